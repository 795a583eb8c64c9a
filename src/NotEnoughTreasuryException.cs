/*
 * Declares a serializable exception with no members of its own, built with or without a message
 * and an inner exception.
 */
using System;
using System.Runtime.Serialization;

[Serializable]
public class NotEnoughTreasuryException : Exception
{
    public NotEnoughTreasuryException() { }
    public NotEnoughTreasuryException(string message) : base(message) { }
    /// <summary>
    /// Keeps the causing exception as InnerException.
    /// </summary>
    public NotEnoughTreasuryException(string message, Exception inner) : base(message, inner) { }
    protected NotEnoughTreasuryException(
      SerializationInfo info,
      StreamingContext context) { }
}
