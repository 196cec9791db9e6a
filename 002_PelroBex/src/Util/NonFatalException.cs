/*
 * Same shape: an ApplicationException subclass built from a message, or from a message plus an
 * inner exception.
 */
using System;

namespace PelroBex.Util
{
	public class NonFatalException : ApplicationException
	{
		public NonFatalException( string message )
			: base( message )
		{
		}
		public NonFatalException( string message, System.Exception innerException )
			: base( message, innerException )
		{
		}
	}
}
