using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using PelroBex.DocumentRetrieval.Document;
using PelroBex.Util;
using PelroBex.Util.Http;
using PelroBex.Util.Settings;

namespace PelroBex.DocumentRetrieval.Handler.Impl
{
	/// <summary>
	///  Provides specific handling for HTTP requests.
	/// </summary>
	public class HttpRequestHandler : SocketRequestHandler
	{
		/// <summary>
		///  Placeholder default constructor.
		/// </summary>
		protected HttpRequestHandler()
		{
		}

		/// <summary>
		///  Constructs an instance for the named handler and connected client, loading
		///  the configured MIME types on first use.
		/// </summary>
		public HttpRequestHandler(string name, TcpClient client) : base(name, client)
		{
			// The table is static and shared by every handler, so the first constructor fills it
			// under the lock and later ones find Count above zero and skip it. Because the
			// settings path includes Name, the first handler's name decides the types for all
			// names.
			lock (mTypeLookup)
			{
				// Process MIME types
				if (mTypeLookup.Count == 0)
				{
					mDefaultContentMimeType = AppSettingsHelper.GetAppSettings("tornenia/documentRetrieval/" + Name + "/httpRequestHandler/contentMimeTypes", "defaultType");
					Dictionary<string, string> types = AppSettingsHelper.GetAppSettingsByPrefix("tornenia/documentRetrieval/" + Name + "/httpRequestHandler/contentMimeTypes", "type-");
					string e;
					foreach(string key in types.Keys)
					{
						// A key such as "type-text/css" with the value "css" maps extension "css"
						// to "text/css". Values are split on single spaces, and the first type
						// listed for an extension wins.
						e = key.Replace("type-","");

						foreach(string ext in types[key].Split(' '))
						{
							if (!mTypeLookup.ContainsKey(ext)) mTypeLookup.Add(ext, e);
						}
					}
				}
			}
		}

		/// <summary>
		///  Blocks (via a thread) until a connection is available, at which point
		///  this method proceeds to service the request.  Upon completion, the
		///  instance should be redundant, and its resources free to reclaim and
		///  place into use again.
		/// </summary>
		public override void HandleRequest()
		{
			// The request is read and parsed before the try block; a failure while parsing closes
			// the request before it goes on to the listener thread.
			RobustHttpRequest request;
			try { request = HttpHelper.HandleRequest(mClient.GetStream()); }
			catch { CloseRequest(); throw; }
			try
			{
				// Process the request
				HandleResponse(request.Method, request.Uri, request.Headers, request.Message);
			}
			catch (DocumentNotFoundException)
			{
				HttpHelper.HandleResponse(request, HttpStatusCode.NotFound, null, mClient.GetStream(), new MemoryStream(StringHelper.UTF8.GetBytes(RESPONSE_NOT_FOUND)), "text/plain", null);
			}
			catch (System.Exception e)
			{
				System.Diagnostics.Trace.WriteLine(e);
				HttpHelper.HandleResponse(request, HttpStatusCode.InternalServerError, null, mClient.GetStream(), new MemoryStream(StringHelper.UTF8.GetBytes(RESPONSE_ERROR)), "text/plain", null);
			}
			finally
			{
				// We're done with the request
				CloseRequest();
			}
		}
		
		/// <summary>
		///  Handles processing a HTTP header section and blank line section (containing
		///  any appropriate body message).  The HandleProcessing method yields a
		///  document appropriate to the request.
		/// </summary>
		public override void HandleResponse(byte[] method, char[] uri, Dictionary<string,string> header, char[] message)
		{
			Document.Document document = HandleProcessing(method, uri, header, message);

			// The request message is passed to Render, so the document may depend on the body.
			Stream sContent = document.Render(message);
			string contentType = GetMimeContentType(uri);
			
			// Send the response
			HttpHelper.HandleResponse(new RobustHttpRequest(method, uri, message, header), HttpStatusCode.OK, null, mClient.GetStream(), sContent, contentType, null);
		}
		
		/// <summary>
		///  Returns the MIME content type inferred from the extension of the filename in the URI,
		///  to be used in the HTTP header.
		/// </summary>
		public static string GetMimeContentType(char[] uri)
		{
			// With no extension the type is text/html. An extension missing from the table falls
			// back to the configured default, which can be null.
			string extension = StringHelper.ExtractExtensionFromFilename(HttpHelper.ExtractFilenameFromUri(uri));

			string mimeContentType = null;
			// The lookup is case sensitive, so "CSS" does not match "css".
			if (extension == null) mimeContentType = "text/html";
			else if (mTypeLookup.ContainsKey(extension)) mimeContentType = mTypeLookup[extension];

			if (mimeContentType == null) mimeContentType = mDefaultContentMimeType;

			return mimeContentType;
		}

		public static int READ_MORE_DATA_INTERVAL = 10;

		public static byte[] mCrLf = new byte[]{13,10};
		
		protected static string mDefaultContentMimeType = null;
		protected static Dictionary<string, string> mTypeLookup = new Dictionary<string, string>();
	}
}
