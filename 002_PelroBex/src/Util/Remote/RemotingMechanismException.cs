/*
 * An ApplicationException subtype that carries a message and can wrap the exception that caused
 * it.
 */
using System;

namespace PelroBex.Util.Remote
{
	public class RemotingMechanismException : ApplicationException
	{
		public RemotingMechanismException(string message) : base(message)
		{
		}

		public RemotingMechanismException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
