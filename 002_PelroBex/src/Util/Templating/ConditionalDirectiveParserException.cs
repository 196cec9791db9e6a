/*
 * ApplicationException subclass with no added members beyond two constructors that pass their
 * arguments to the base.
 */
using System;

namespace PelroBex.Util.Templating {
public class ConditionalDirectiveParserException	: ApplicationException
{
	public ConditionalDirectiveParserException(string message): base(message)
	{}

	/// <summary>
	/// The causing exception is kept as InnerException.
	/// </summary>
	public ConditionalDirectiveParserException(string message, Exception innerException): base(message, innerException)
	{}
}
}
