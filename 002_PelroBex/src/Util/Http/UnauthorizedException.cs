/*
 * Exception type whose two constructors pass the message, and optionally an inner exception, to
 * ApplicationException.
 */
using System;

namespace PelroBex.Util.Http
{
	public class UnauthorizedException : System.ApplicationException
	{
		public UnauthorizedException (string message) : base(message)
		{}

		public UnauthorizedException (string message, Exception innerException) : base(message, innerException)
		{}
	}
}
