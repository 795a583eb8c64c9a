/*
 * Declares a serializable exception with no members of its own, built with or without a message
 * and inner exception.
 */
using System;
using System.Runtime.Serialization;

[Serializable]
public class UnvalidPlayerException : Exception
{
    public UnvalidPlayerException() { }
    public UnvalidPlayerException(string message) : base(message) { }
    public UnvalidPlayerException(string message, Exception inner) : base(message, inner) { }
    protected UnvalidPlayerException(
      SerializationInfo info,
      StreamingContext context) { }
}
