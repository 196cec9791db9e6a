/*
 * Proxies a request under /forum/ to the forum host and sends back its page with the links
 * rewritten. Root-relative src and href values are pointed at the forum host, except links to
 * index.php, which are pointed back under /forum/ so they return through this handler. Only
 * Set-Cookie headers are passed on.
 */
using System;
using System.Web;
using System.Text;
using System.Web.SessionState;
using System.Web.UI;
using System.Text.RegularExpressions;
using System.IO;
using System.Collections.Generic;

namespace PelroBex.Util.Http {
    public class ActionNativeHttpProxyHandler : IHttpHandler, IRequiresSessionState {

        public bool IsReusable {
            get { return true; }
        }

        public void ProcessRequest(HttpContext context) {

            // Drops the first six characters and keeps the slash after "forum", so
            // "/forum/index.php?t=1" becomes "/index.php?t=1".
            string path = context.Request.RawUrl.Substring("/forum/".Length - 1);

            // Clears whatever the response already holds, so only the proxied status, headers and
            // body go out.
            context.Response.ClearHeaders();
            context.Response.ClearContent();

            RobustHttpResponse response = HttpHelper.RobustHttpRequest(new Uri("http://forums.partner.example" + path), context.Request.HttpMethod, "text/html", null, null, null, null, HttpHelper.DEFAULT_TIMEOUT, new HttpUploadFile[0], null);

            Dictionary<string, string> headers = new Dictionary<string, string>();

            foreach (string key in response.Headers.Keys) {
                // Only pass cookies...
                if(key == "Set-Cookie") headers.Add(key, response.Headers[key]);
            }

            StringBuilder findSrc = new StringBuilder(response.Body);

            findSrc = findSrc.Replace("src=\"/", "src=\"http://forums.partner.example/");
            findSrc = findSrc.Replace("src='/", "src='http://forums.partner.example/");
            findSrc = findSrc.Replace("href=\"/", "href=\"http://forums.partner.example/");
            // Must run after the href rewrite, which has just made "/index.php" links absolute;
            // this turns those, and any absolute forum-host index.php link, back into local
            // /forum/ links.
            findSrc = findSrc.Replace("http://forums.partner.example/index.php", "/forum/index.php");

            string staticBody = findSrc.ToString();

            // The forum host is put in front of single-quoted src values that don't start with
            // "http:"; root-relative ones were already handled above.
            string body = new Regex("src='(?!http:)").Replace(staticBody, "src='http://forums.partner.example/");

            // Encoded as the body was read, which the response then declares.
            MemoryStream bodyStream = new MemoryStream(response.Encoding.GetBytes(body));

            // ASP.NET writes the status line and headers itself: they are set on the response,
            // and only the body goes into its stream.
            context.Response.StatusCode = (int)response.ResponseCode;
            context.Response.ContentType = "text/html";
            context.Response.Charset = response.Encoding.WebName;
            foreach (string key in headers.Keys)
                context.Response.AppendHeader(key, headers[key]);
            StreamHelper.StreamCopy(bodyStream, context.Response.OutputStream);

            context.Response.OutputStream.Flush();
        }
    }
}
