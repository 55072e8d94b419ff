/*
 * Exception that can carry an ErrorDetails object, attached only through the internal constructors
 * and read back with GetDetails.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;

[Serializable]
internal sealed class DetailedException : Exception
{
	/// <summary>
	/// Hidden from debugger views; stays null whenever a public constructor is used.
	/// </summary>
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly ErrorDetails details;

	public DetailedException()
	{
	}

	public DetailedException(string message) : base(message)
	{
	}

	public DetailedException(string message, Exception innerException) : base(message, innerException)
	{
	}

	internal DetailedException(string message, ErrorDetails owner) : base(message)
	{
		details = owner;
	}

	internal DetailedException(string message, ErrorDetails owner, Exception innerException) : base(message, innerException)
	{
		details = owner;
	}

	protected DetailedException(SerializationInfo info, StreamingContext context) : base(info, context)
	{
	}

	/// <summary>
	/// Returns the ErrorDetails passed at construction, or null if none was given.
	/// </summary>
	internal ErrorDetails GetDetails()
	{
		return details;
	}
}
