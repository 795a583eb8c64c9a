/*
 * Declares a serializable exception with no members of its own, built with or without a message
 * and inner exception.
 */
using System;
using System.Runtime.Serialization;

[Serializable]
public class UnvalidUnitException : Exception
{
    public UnvalidUnitException() { }
    public UnvalidUnitException(string message) : base(message) { }
    public UnvalidUnitException(string message, Exception inner) : base(message, inner) { }
    protected UnvalidUnitException(
      SerializationInfo info,
      StreamingContext context) { }
}
