/*
 * Declares a serializable exception with no members of its own, built with or without a message
 * and inner exception.
 */
using System;
using System.Runtime.Serialization;

[Serializable]
public class UnvalidNationException : Exception
{
    public UnvalidNationException() { }
    public UnvalidNationException(string message) : base(message) { }
    public UnvalidNationException(string message, Exception inner) : base(message, inner) { }
    protected UnvalidNationException(
      SerializationInfo info,
      StreamingContext context) { }
}
