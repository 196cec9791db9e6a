/*
 * Copies the method, URL, form text and headers of an HttpRequest into plain arrays and a
 * dictionary, or assembles the same fields from given parts.
 */
using System;
using System.Collections.Generic;
using System.Resources;
using System.Web;

namespace PelroBex.Util.Http {
	public struct RobustHttpRequest {
		public char[] Message;
		public byte[] Method;
		public char[] Uri;

		public Dictionary<string, string> Headers;

		public RobustHttpRequest(HttpRequest request) {
			this.Method = StringHelper.UTF8.GetBytes(request.HttpMethod);
			this.Uri = request.Url.ToString().ToCharArray();
			this.Message = request.Form.ToString().ToCharArray();

			Dictionary<string, string> headers = new Dictionary<string, string>();

			// Repeated headers arrive under one key, so Add never sees a duplicate; lookups in the
			// copy are case-sensitive, unlike lookups in request.Headers.
			foreach (string key in request.Headers)
                headers.Add(key, request.Headers[key]);

			this.Headers = headers;
		}

		public RobustHttpRequest(byte[] method, char[] uri, char[] message, Dictionary<string, string> headers) {
			this.Method = method;
			this.Uri = uri;
			this.Message = message;
			this.Headers = headers;
		}
	}
}
