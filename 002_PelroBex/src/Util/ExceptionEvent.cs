using System;

namespace PelroBex.Util
{
	/// <summary>
	/// Defines a struct that records an exception and its timestamp
	/// </summary>
	public struct ExceptionEvent
	{
		/// <summary>
		/// A default instance has a null Exception and DateTime.MinValue.
		/// </summary>
		public Exception Exception;
		public DateTime DateTime;
	}
}
