/*
 * Declares a serializable exception with no members of its own, built with or without a message
 * and an inner exception.
 */
using System;
using System.Runtime.Serialization;

[Serializable]
public class EconomicHelpException : Exception
{
    public EconomicHelpException() { }
    public EconomicHelpException(string message) : base(message) { }
    public EconomicHelpException(string message, Exception inner) : base(message, inner) { }
    /// <summary>
    /// Rebuilds the exception from serialized data through the base.
    /// </summary>
    protected EconomicHelpException(
      SerializationInfo info,
      StreamingContext context) : base(info, context) { }
}
