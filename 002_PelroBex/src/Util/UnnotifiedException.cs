/*
 * ApplicationException subclass whose only constructor requires both a message and an inner
 * exception.
 */
using System;

namespace PelroBex.Util
{
	public class UnnotifiedException : ApplicationException
	{
		public UnnotifiedException(String message, Exception e)
			: base(message, e)
		{}
	}
}
