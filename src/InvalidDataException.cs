/*
 * Exception type offering the standard constructors: none, a message, or a message with an inner
 * exception.
 */
using System;
using System.IO;

[Serializable]
public class InvalidDataException : Exception
{
    public InvalidDataException() { }
    public InvalidDataException(string message) : base(message) { }
    public InvalidDataException(string message, Exception innerException) : base(message, innerException) { }
}
