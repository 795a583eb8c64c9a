/*
 * Declares a serializable exception with no members of its own, built with or without a message
 * and an inner exception.
 */
using System;
using System.Runtime.Serialization;

[Serializable]
public class NoMouvementLeftException : Exception
{
    public NoMouvementLeftException() { }
    public NoMouvementLeftException(string message) : base(message) { }
    /// <summary>
    /// Keeps the causing exception as InnerException.
    /// </summary>
    public NoMouvementLeftException(string message, Exception inner) : base(message, inner) { }
    protected NoMouvementLeftException(
      SerializationInfo info,
      StreamingContext context) { }
}
