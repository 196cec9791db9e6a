using System;
namespace PelroBex.Util.Http {
	/// <summary>
	/// Exception thrown when an HTTP method is not supported as part of an HTTP request.
	/// </summary>
	public class HttpMethodNotSupportedException : ApplicationException {
		public HttpMethodNotSupportedException(string message) : base(message) {}
		/// <summary>
		/// Keeps the underlying failure as the inner exception so its cause and stack trace
		/// survive.
		/// </summary>
		public HttpMethodNotSupportedException(string message, Exception innerException) : base(message, innerException) {}
	}
}
