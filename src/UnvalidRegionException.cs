/*
 * Declares a serializable exception with no members of its own, built with or without a message
 * and inner exception.
 */
using System;
using System.Runtime.Serialization;

[Serializable]
public class UnvalidRegionException : Exception
{
    public UnvalidRegionException() { }
    public UnvalidRegionException(string message) : base(message) { }
    public UnvalidRegionException(string message, Exception inner) : base(message, inner) { }
    protected UnvalidRegionException(
      SerializationInfo info,
      StreamingContext context) { }
}
