using System;
using System.Text;
using System.IO;
using System.Web;

using PelroBex.Util.Http;
using PelroBex.DocumentRetrieval;
using PelroBex.Util.Settings;

namespace PelroBex.DocumentRetrieval.Document.Impl {
	public class HttpDocumentSource : DocumentSource {
		protected string mName;
		
		/**
		 * Creates a new HttpDocumentSource based upon the document source configuration name
		 */
		public HttpDocumentSource(string name) {
			mName = name;
		}
	
		public string Name {
			get {
				return mName;
			}
		}

		public Document GetDocument(char[] identifier) {
			Uri uri;
			// try and form the URI
			string rawIdentifier = new string(identifier);
			string identifierString = HttpUtility.UrlPathEncode(rawIdentifier);
			// Any colon in the raw identifier makes it absolute, and it is then parsed unencoded.
			// Otherwise the path-encoded form is appended to the configured hostname for this
			// source's name.
			try {
				
				// if the URL is fully qualified then leave it be
				// if it isnt, append our predefined hostname to it
				if (rawIdentifier.IndexOf(':') > -1) uri = new Uri(rawIdentifier);
				else uri = new Uri(AppSettingsHelper.GetAppSettings("tornenia/documentRetrieval/" + Name + "/httpDocumentSource", "hostname") + identifierString);
				
			} catch (UriFormatException e) {
				throw new DocumentRetrievalException("Failed to interpret misformed URL: \"" + identifierString + "\"", e);
			}
			
			// do the HTTP request
			RobustHttpResponse response = null;
			try {
				// The request runs once, here, not when the document is rendered.
				response = HttpHelper.RobustHttpRequest(uri, "GET", null, null, null, null, null, -1, null, null);
			} catch (Exception e) {
				throw new DocumentRetrievalException("Failed to open stream to URL: \"" + uri + "\" as the connection was refused", e);
			}

			// glue together the Document, and return it
			Document.RenderMethod render;
			Document.LengthMethod length;

			// The parameters are ignored. Each call re-encodes the cached body into a fresh
			// stream.
			render = delegate(char[] parameters) {
				return new MemoryStream(response.Encoding.GetBytes(response.Body));
			};
			
			// Counts characters of the body, not encoded bytes.
			length = delegate() {
				return response.Body.Length;
			};

			return new Document(render, length);
		}
	}
}
