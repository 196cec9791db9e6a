using System.Collections.Generic;
using PelroBex.DocumentRetrieval.Document;

namespace PelroBex.DocumentRetrieval.Handler
{
	/// <summary>
	///  Defines and partially implements a request handler.
	///  
	///  Request handlers are intended to encapsulate the snarled nature of socket
	///  level communications.
	/// </summary>
	public abstract class RequestHandler
	{
		/// <summary>
		/// Shared status texts; these are public static fields, not constants, so any code can
		/// reassign them.
		/// </summary>
		public static string RESPONSE_OKAY = "Okay.";
		public static string RESPONSE_NOT_FOUND = "Not found.";
		public static string RESPONSE_ERROR = "Error processing.";
		public static string RESPONSE_CANT_SERVICE = "Can't service request.";

		/// <summary>
		///  Blocks (via a thread) until a connection is available, at which point
		///  this method proceeds to service the request.  Upon completion, the
		///  instance should be redundant, and its resources free to reclaim and
		///  place into use again.
		/// </summary>
		public abstract void HandleRequest();

		/// <summary>
		///  Handles processing the request, yielding the document to respond with.
		///  
		///  Different implementations of the handler will write different answers.
		/// </summary>
		public abstract Document.Document HandleProcessing(byte[] method, char[] uri, Dictionary<string,string> header, char[] message);

		/// <summary>
		///  Handles the return response, after the input has been processed.
		/// </summary>
		public abstract void HandleResponse(byte[] method, char[] uri, Dictionary<string,string> header, char[] message);
	}
}
