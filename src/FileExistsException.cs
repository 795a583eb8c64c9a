/*
 * Declares a serializable exception with no members of its own, built with or without a message
 * and an inner exception.
 */
using System;
using System.Runtime.Serialization;

[Serializable]
public class FileExistsException : Exception
{
    public FileExistsException() { }
    public FileExistsException(string message) : base(message) { }
    public FileExistsException(string message, Exception inner) : base(message, inner) { }
    /// <summary>
    /// Rebuilds the exception from serialized data through the base.
    /// </summary>
    protected FileExistsException(
      SerializationInfo info,
      StreamingContext context) : base(info, context) { }
}
