using System;

/// <summary>
/// Represents an exception that is thrown when an operation fails.
/// </summary>
internal class OperationException : Exception
{
    /// <summary>
    /// Initializes a new instance of the <see cref="OperationException"/> class.
    /// </summary>
    public OperationException() { }

    /// <summary>
    /// Initializes a new instance of the <see cref="OperationException"/> class with a specified error message.
    /// </summary>
    /// <param name="message">The message that describes the error.</param>
    public OperationException(string message) : base(message) { }

    /// <summary>
    /// Initializes a new instance of the <see cref="OperationException"/> class with a specified error message and a reference to the inner exception that is the cause of this exception.
    /// </summary>
    /// <param name="message">The error message that explains the reason for the exception.</param>
    /// <param name="innerException">The exception that is the cause of the current exception.</param>
    public OperationException(string message, Exception innerException) : base(message, innerException) { }
}
