/*
 * ApplicationException subclass that adds no state of its own, only constructors forwarding to the
 * base.
 */
using System;

namespace PelroBex.Util.Cache {
public class RelationshipPagingException	: ApplicationException
{
	public RelationshipPagingException(string message): base(message)
	{}

	/// <summary>
	/// The causing exception is kept as InnerException.
	/// </summary>
	public RelationshipPagingException(string message, Exception innerException): base(message, innerException)
	{}
}
}
