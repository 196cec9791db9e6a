/*
 * Implements a small HTTP client and server over raw sockets and streams. On the client side, the
 * redirect-following RobustHttpRequest calls the single-shot overload, which builds the request
 * text (with optional multipart uploads), sends it through MakeRequest, and parses the status,
 * headers and a possibly compressed body. The UseWebService overloads wrap a SOAP envelope around
 * that path and turn a soap:Fault reply into a SoapException. On the server side, HandleRequest
 * reads and parses an incoming request from a stream, and HandleResponse writes a status line,
 * headers and an optionally gzipped body back. The remaining helpers take file names, paths and
 * host names out of URLs, build an HttpCookie from a header value, and match crawlers against
 * lists that IsCrawler loads lazily into static fields under a lock.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Web;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.IO.Compression;
using System.Xml;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.Web.Caching;
using PelroBex.Util.Settings;

namespace PelroBex.Util.Http
{
    /// <summary>
    /// Every member is static; the only shared mutable state is the crawler lists near the end.
    /// </summary>
    public class HttpHelper
    {
        public const string HTTP_METHOD_GET = "GET";
        public const string HTTP_METHOD_POST = "POST";
        public const string HTTP_METHOD_HEAD = "HEAD";

        /// <summary>
        /// In milliseconds; it becomes the socket send and receive timeout in MakeRequest.
        /// </summary>
        public const int DEFAULT_TIMEOUT = 30000;

        /// <summary>
        /// Envelope text up to and including the opening Body tag; UseWebService puts the method
        /// element between this and CLOSE_SOAP_BODY.
        /// </summary>
        public const string OPEN_SOAP_BODY = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<soap:Envelope xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\">\n\t<soap:Body>\n";
        public const string CLOSE_SOAP_BODY = "\t</soap:Body>\n</soap:Envelope>";

        /// <summary>
        /// Sends already-serialized request bytes over a new IPv4 TCP connection and gathers the
        /// reply in 256-byte reads; the result is the raw status line, headers and body, unparsed.
        /// If a send or receive timeout elapses, the socket call throws a SocketException.
        /// </summary>
        public static byte[] MakeRequest(Uri uri, byte[] prepared, int timeout)
        {
            List<byte> receivedData = new List<byte>();
            using (Socket httpRequest = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
            {
                httpRequest.SendTimeout = timeout;
                httpRequest.ReceiveTimeout = timeout;
                httpRequest.Connect(uri.Host, uri.Port);
                byte[] rec = new byte[256];
                httpRequest.Send(prepared, prepared.Length, SocketFlags.None);
                int del = httpRequest.Receive(rec, rec.Length, SocketFlags.None);

                for (int i = 0; i < del; i++)
                    receivedData.Add(rec[i]);

                // Receive returns zero only when the peer closes its side; the requests built
                // below say HTTP/1.0 without keep-alive, so the server ends the response that way.
                while (del > 0)
                {
                    del = httpRequest.Receive(rec, rec.Length, SocketFlags.None);
                    for (int i = 0; i < del; i++)
                        receivedData.Add(rec[i]);
                }

                httpRequest.Shutdown(SocketShutdown.Both);
                httpRequest.Close();
            }

            return receivedData.ToArray();
        }

        /// <summary>
        /// Follows only 302 Found, resending the same method, body and files. The counter is
        /// decremented before each attempt and the loop goes on while it stays non-negative, so at
        /// most redirectsToFollow + 1 requests go out: with 2, requests run at 1, 0 and -1, and a
        /// third 302 is returned as is. A negative count still gets one request, because of the
        /// first-pass flag.
        /// </summary>
        public static RobustHttpResponse RobustHttpRequest(Uri uri, string method, string httpContentType, string message, string userAgent,
            string username, string password, int timeout, HttpUploadFile[] files, string[] headers, int redirectsToFollow)
        {
            bool haventDoneAnything = true;
            RobustHttpResponse response = null;
            while(haventDoneAnything || redirectsToFollow >= 0)
            {
                haventDoneAnything = false;
                redirectsToFollow--;
                response = RobustHttpRequest(uri, method, httpContentType, message, userAgent, username, password, timeout, files, headers);
                if (response.ResponseCode == HttpStatusCode.Found && response.Headers.ContainsKey("Location"))
                {
                    if(response.Headers["Location"].IndexOf(':')>-1) //absolute
                        uri = new Uri(response.Headers["Location"]);
                    else
                        uri = new Uri(uri.AbsoluteUri.ToString().Substring(0, uri.AbsoluteUri.ToString().Length - uri.AbsolutePath.ToString().Length) + response.Headers["Location"]);
                }
                else
                    break;
            }
            return response;
        }

        /// <summary>
        /// Goes to the string-message overload with an empty message, so the method element is sent
        /// with no arguments.
        /// </summary>
        public static string UseWebService(string uri, string xmlNamespace, string methodName)
        {
            return UseWebService(uri, xmlNamespace, methodName, string.Empty);
        }

        public static string UseWebService(string uri, string xmlNamespace, string methodName, Dictionary<string, string> arguments)
        {
            return UseWebService(uri, xmlNamespace, methodName, arguments, DEFAULT_TIMEOUT);
        }

        public static string UseWebService(string uri, string xmlNamespace, string methodName, Dictionary<string, string> arguments, int timeout)
        {
            return UseWebService(uri, xmlNamespace, methodName, arguments, timeout, null, null);
        }

        /// <summary>
        /// With a username, the call carries it and the password as basic authorization.
        /// </summary>
        public static string UseWebService(string uri, string xmlNamespace, string methodName, Dictionary<string, string> arguments, int timeout,
            string username, string password)
        {
            // Keys and values are appended as they are, so they must already be valid XML text.
            // Elements after the first get three tabs to line up with the indent the message
            // overload puts before the first, and the final newline is removed because that
            // overload adds its own. Example: {a: 1, b: 2} becomes '<a>1</a>\n\t\t\t<b>2</b>'.
            StringBuilder method = new StringBuilder();
            int i = 0;
            foreach(string key in arguments.Keys)
            {
                if (i++ > 0)
                    method.Append("\t\t\t");
                method.Append("<");
                method.Append(key);
                method.Append(">");
                method.Append(arguments[key]);
                method.Append("</");
                method.Append(key);
                method.Append(">\n");
            }
            if (arguments.Count > 0)
                method.Remove(method.Length - 1, 1);
            return UseWebService(uri, xmlNamespace, methodName, method.ToString(), timeout, username, password);
        }

        public static string UseWebService(string uri, string xmlNamespace, string methodName, string message)
        {
            return UseWebService(uri, xmlNamespace, methodName, message, DEFAULT_TIMEOUT);
        }

        public static string UseWebService(string uri, string xmlNamespace, string methodName, string message, int timeout)
        {
            return UseWebService(uri, xmlNamespace, methodName, message, timeout, null, null);
        }

        public static string UseWebService(string uri, string xmlNamespace, string methodName, string message, int timeout,
            string username, string password)
        {
            // SOAPAction is built as namespace + '/' + method below, so a trailing slash would
            // double the slash.
            if (xmlNamespace.EndsWith("/"))
                throw new ApplicationException("xmlNamespace should not end with a trailing slash, got: " + xmlNamespace);

            string prepared = OPEN_SOAP_BODY + "\t\t<" + methodName + " xmlns=\"" + xmlNamespace + "\">\n\t\t\t" + message
                + "\n\t\t</" + methodName + ">\n" + CLOSE_SOAP_BODY;

            // This calls the single-shot overload, so a redirect is not followed here; the null
            // user agent falls back to the product string.
            RobustHttpResponse httpResponse = RobustHttpRequest(new Uri(uri), HTTP_METHOD_POST, @"text/xml", prepared, null, username, password, timeout, new HttpUploadFile[0],
                new string[] { @"SOAPAction: """ + xmlNamespace + "/" + methodName + @"""" });

            XmlNode node = XmlHelper.ToXmlNode(httpResponse.Body);
            
            // The exception is raised only when the parsed reply has no first child and the status
            // is not 200, so a non-200 reply with XML content goes on to the soap:Fault check.
            if ((!node.HasChildNodes || node.ChildNodes[0] == null) && httpResponse.ResponseCode != HttpStatusCode.OK)
                throw new HttpException((int)httpResponse.ResponseCode, "Server did not return 200 or a valid soap fault, or the response body was empty:\n" 
                    + httpResponse.ToString());

            node = node.ChildNodes[0];

            // At this level, the first child is either a soap:Fault element or the response
            // element, whose own child may be the <method>Result wrapper.
            if (node.ChildNodes[0].Name == "soap:Fault")
            {
                string faultCode = null;
                string faultString = null;
                string faultActor = null;
                XmlNode detail = null;
                // Children other than the four names are ignored, and any that are absent stay
                // null in the thrown SoapException.
                foreach (XmlNode e in node.ChildNodes[0]) //soap:Fault
                {
                    if (e.Name == "faultcode")
                        faultCode = e.InnerText;
                    else if (e.Name == "faultstring")
                        faultString = e.InnerText;
                    else if (e.Name == "faultactor")
                        faultActor = e.InnerText;
                    else if (e.Name == "detail")
                    {
                        detail = e;
                    }
                }
                throw new SoapException(faultString, new XmlQualifiedName(faultCode), faultActor, detail);
            }

            // For a method Foo, a first child named FooResult is unwrapped, so the caller gets the
            // inner XML of the result; any other shape returns the inner XML of the whole response
            // element.
            XmlNode retNode = node.ChildNodes[0];
            if (retNode.HasChildNodes && retNode.ChildNodes[0] != null && retNode.ChildNodes[0].Name == methodName + "Result")
                retNode = retNode.ChildNodes[0];

            return retNode.InnerXml;
        }

        /// <summary>
        /// Writes a complete response to the client stream: status line, fixed headers, caller
        /// headers, then the body copied from message, gzipped when the client allows it. Header
        /// text goes through a buffered writer and the body goes straight to stream, which is why
        /// the flush below comes first.
        /// </summary>
        public static void HandleResponse(RobustHttpRequest request, HttpStatusCode httpStatusCode, Encoding encoding, 
            Stream stream, Stream message, string contentType, Dictionary<string, string> extraHeaders)
        {
            // ISO-8859-1 writes no byte-order mark before the status line.
            StreamWriter s = new StreamWriter(stream, StringHelper.ISO88591);
            s.AutoFlush = false;

            // Compared element by element, case-sensitively; any method other than GET or POST
            // gets a bare 501 status line, with no headers, blank line or body.
            if ((request.Method.Length != 3 || request.Method[0] != 'G' || request.Method[1] != 'E' || request.Method[2] != 'T') &&
                (request.Method.Length != 4 || request.Method[0] != 'P' || request.Method[1] != 'O' || request.Method[2] != 'S' || request.Method[3] != 'T'))
            {
                s.Write(RESPONSE_CANT_SERVICE + "\r\n");
                s.Flush();
            }
            else
            {
                s.Write("HTTP/1.1 " + (int)httpStatusCode + " " + HttpWorkerRequest.GetStatusDescription((int)httpStatusCode) + "\r\n");
                // A substring test, so any Accept-Encoding value that contains 'gzip' enables
                // compression; the name lookup matches header names exactly as HandleRequest
                // stored them.
                bool gzip = request.Headers.ContainsKey("Accept-Encoding") && request.Headers["Accept-Encoding"].Contains("gzip");
                s.Write("Date: ");
                s.Write(DateHelper.FormatForHttp(DateTime.Now));
                s.Write("\r\nServer: ");
                s.Write(PelroBex.Licensing.LicenseHelper.Instance().ProductString);
                s.Write("\r\nPragma: no-cache\r\n");
                s.Write("Content-Type: ");
                s.Write(contentType);
                if (encoding != null)
                {
                    s.Write("; charset=");
                    s.Write(encoding.WebName);
                }
                s.Write("\r\n");
                if (extraHeaders != null)
                    foreach (string key in extraHeaders.Keys)
                    {
                        s.Write(key);
                        s.Write(": ");
                        s.Write(extraHeaders[key]);
                        s.Write("\r\n");
                    }
                s.Write("Connection: close\r\n");
                // Stream.Length throws NotSupportedException on streams that cannot seek, so
                // message must know its length, as a MemoryStream or FileStream does.
                long length = message.Length;
                if (gzip)
                {
                    // The compressed size is not known before writing, so Content-Length is left
                    // out; the Connection: close header lets the client read to end of stream
                    // instead.
                    length = -1;
                    s.Write("Content-Encoding: gzip\r\n");
                }
                if (length != -1)
                {
                    s.Write("Content-Length: ");
                    s.Write(length);
                    s.Write("\r\n");
                }
                s.Write("\r\n");
                try
                {
                    // AutoFlush is off and the body bypasses the writer, so without this flush the
                    // body would reach the stream ahead of the headers.
                    s.Flush();
                    if (stream.CanWrite)
                    {
                        try
                        {
                            if (gzip)
                            {
                                // leaveOpen is true, so closing the gzip stream writes its trailer
                                // without closing the client stream.
                                GZipStream gzipped = new GZipStream(stream, CompressionMode.Compress, true);
                                StreamHelper.StreamCopy(message, gzipped);
                                gzipped.Close();
                            }
                            else 
                                StreamHelper.StreamCopy(message, stream);
                        }
                        catch (InvalidOperationException e)
                        {
                            // Write failures here and below are traced and swallowed; the caller
                            // gets no exception.
                            Trace.WriteLine(e.ToString());
                        }
                    }
                }
                catch (System.IO.IOException e)
                {
                    Trace.WriteLine(e.ToString());
                }
            }
        }

        /// <summary>
        /// CR LF CR LF, the blank line that ends an HTTP header block.
        /// </summary>
        public static byte[] END_OF_HEADER = { 13, 10, 13, 10 };
        /// <summary>
        /// HandleRequest searches the raw bytes for this; the match is case-sensitive and can hit
        /// the body as well as the headers.
        /// </summary>
        public static byte[] CONTENT_LENGTH = Encoding.ASCII.GetBytes("Content-Length:");

        /// <summary>
        /// Bare status lines with no headers; within this class only RESPONSE_CANT_SERVICE is
        /// written.
        /// </summary>
        public static string RESPONSE_OKAY = "HTTP/1.1 200 OK\r\n";
        public static string RESPONSE_NOT_FOUND = "HTTP/1.1 404 Not Found\r\n";
        public static string RESPONSE_ERROR = "HTTP/1.1 500 Internal Server Error\r\n";
        public static string RESPONSE_CANT_SERVICE = "HTTP/1.1 501 Not Implemented\r\n";

        /// <summary>
        /// Reads a request in 256-byte chunks until the header block is complete and, if
        /// Content-Length was sent, until the whole body has arrived. Headers are parsed once, when
        /// the terminator first shows up, then the request line and body are cut out of the
        /// collected bytes. A stream that ends before the header terminator stops the loop and
        /// leads to the parse errors below.
        /// </summary>
        public static RobustHttpRequest HandleRequest(Stream stream)
        {
            byte[] incomingData = new byte[256];
            // readSoFar is the last chunk size (zero ends the loop); searchState is the terminator
            // index or -1; contentLengthIndex holds the Content-Length value, not an index, or -1;
            // endOfData is the terminator index + 2 once headers are parsed, else -1.
            int readSoFar = -1;
            int searchState = -1;
            int contentLengthIndex = -1;
            int endOfData = -1;
            Dictionary<string, string> headers = new Dictionary<string, string>();
            List<byte> allData = new List<byte>();

            while (readSoFar != 0)
            {
                try
                {
                    readSoFar = stream.Read(incomingData, 0, incomingData.Length);
                }
                catch (System.IO.IOException)
                {
                    // The message decodes the 256-byte buffer as left by the last read that
                    // succeeded.
                    throw new HttpException("Failed to read full request, gave up at: \"" + StringHelper.UTF8.GetString(incomingData)
                        + "\"");
                }
                for (int i = 0; i < readSoFar; i++)
                {
                    if (searchState == -1 && (incomingData[i] == (byte)3 || incomingData[i] == (byte)4)) //end of text or end of transmission before the header ended, that is, the client has given up on us; a body may hold these bytes
                    {
                        // When the terminator is already in allData, the control byte is kept as
                        // body data; otherwise reading stops and the byte is dropped.
                        searchState = StringHelper.ArrayIndexInArray<byte>(allData, END_OF_HEADER);
                        if (searchState == -1)
                        {
                            readSoFar = 0;
                            break;
                        }
                    }
                    allData.Add(incomingData[i]);
                }
                // The whole buffer is scanned again after each chunk, so a terminator split across
                // two reads is still found.
                if (searchState == -1)
                    searchState = StringHelper.ArrayIndexInArray<byte>(allData, END_OF_HEADER);

                if (searchState > -1 && endOfData == -1) //done header, haven't determined end-of-data location
                {
                    byte[] allDataArray = allData.ToArray();
                    // Parsing starts after the first LF, skipping the request line, and stops at
                    // endOfData, so the last header's CR LF is included and the blank line is not.
                    int currentLocation = Array.IndexOf<byte>(allDataArray, 10) + 1;
                    endOfData = (StringHelper.ArrayIndexInArray<byte>(allDataArray, END_OF_HEADER)) + 2;
                    bool onName = true;
                    StringBuilder headerName = new StringBuilder();
                    StringBuilder headerValue = new StringBuilder();
                    for (int i = currentLocation; i < endOfData; i++)
                    {
                        if (onName && allDataArray[i] == (byte)58) //still reading name, and this is colon
                        {
                            onName = false;
                            currentLocation = i;
                        }
                        else if (onName) //still reading name
                        {
                            // Each byte becomes one char, i.e. Latin-1 names.
                            headerName.Append((char)allDataArray[i]);
                        }
                        else if (!onName && allDataArray[i] == 10) //reading value, but newline
                        {
                            onName = true;
                            currentLocation = i;
                            // The first char after the colon is dropped, expecting one space; the
                            // value keeps its trailing CR, so 'Host: x\r\n' stores 'x\r'. A
                            // repeated header name makes Add throw ArgumentException.
                            headers.Add(headerName.ToString(), headerValue.Length > 0 ? headerValue.ToString().Substring(1) : string.Empty);
                            headerName.Remove(0, headerName.Length);
                            headerValue.Remove(0, headerValue.Length);
                        }
                        else if (!onName)
                        {
                            headerValue.Append((char)allDataArray[i]);
                        }
                    }
                    if (headers.ContainsKey("Content-Length"))
                    {
                        // int.TryParse accepts the trailing CR as trailing white space; a negative
                        // or non-numeric value is rejected.
                        if (!int.TryParse(headers["Content-Length"], out contentLengthIndex) || contentLengthIndex < 0)
                            throw new HttpException("Misformed request, invalid Content-Length");
                    }
                }

                int contentLengthHeaderIndex = StringHelper.ArrayIndexInArray<byte>(allData, CONTENT_LENGTH);
                // Once headers are complete, reading stops at once if the Content-Length bytes
                // appear nowhere in the data.
                if (searchState > -1 && contentLengthHeaderIndex == -1) //no content to be read
                {
                    break;
                }
                else if (searchState > -1 && contentLengthIndex != -1 && (long)contentLengthIndex + endOfData + 2 <= allData.Count) //got all data
                {
                    break;
                }
            }

            byte[] fullData = allData.ToArray();
            
            //First line of any request must be [COMMAND] /[URI] HTTP/[VERSION], where terminating new line is [13,10]
            int endOfFirstLine = Array.IndexOf<byte>(fullData, 10);
            if (endOfFirstLine == -1)
                throw new HttpException("Misformed request, couldn't find end of Uri");

            // The method runs to the first space and the URI to the second: 'GET /a?b HTTP/1.1'
            // gives 'GET' and '/a?b'.
            int methodEndLocation = Array.IndexOf<byte>(fullData, 32);
            if (methodEndLocation == -1)
                throw new HttpException("Misformed request, couldn't find end of method");
            byte[] method = new byte[methodEndLocation];
            Array.ConstrainedCopy(fullData, 0, method, 0, methodEndLocation);

            int uriEndLocation = Array.IndexOf<byte>(fullData, 32, methodEndLocation + 1);
            if (uriEndLocation == -1)
                throw new HttpException("Misformed request, couldn't find end of Uri");
            byte[] uri = new byte[uriEndLocation - methodEndLocation - 1];
            Array.ConstrainedCopy(fullData, methodEndLocation + 1, uri, 0, uri.Length);

            // Every byte after the blank line counts as body, so extra bytes from the last read
            // also fail the match with Content-Length.
            byte[] content = new byte[fullData.Length - endOfData - 2];
            if (contentLengthIndex != -1 && content.Length != contentLengthIndex)
                throw new ApplicationException("Checksum error, content length header data did not match real content length");
            Array.ConstrainedCopy(fullData, endOfData + 2, content, 0, content.Length);
            // ASCII decoding turns each byte above 127 into '?'.
            char[] charContent = Encoding.ASCII.GetString(content).ToCharArray();
            // HtmlDecode resolves HTML entities such as &amp;; percent escapes stay as they are.
            char[] charMethod = HttpUtility.HtmlDecode(Encoding.ASCII.GetString(uri)).ToCharArray();

            return new RobustHttpRequest(method, charMethod, charContent, headers);
        }

        /// <summary>
        /// Builds the full request as ISO-8859-1 text, sends it through MakeRequest, then splits
        /// the reply into status code, a header map and a body decoded with the reply's charset
        /// after any gzip or deflate is undone. The Content-Length and Content-Type lines are added
        /// last, at a saved position, once the body size is known.
        /// </summary>
        public static RobustHttpResponse RobustHttpRequest(Uri uri, string method, string httpContentType, string message, string userAgent,
            string username, string password, int timeout, HttpUploadFile[] files, string[] headers)
        {
            StringBuilder request = new StringBuilder();

            // HTTP/1.0 with no keep-alive, so the server closes after replying, which is how
            // MakeRequest knows the reply is over. The Host header carries no port.
            request.Append(method).Append(' ').Append(uri.PathAndQuery).Append(" HTTP/1.0\r\n");
            request.Append("Host: ").Append(uri.Host).Append("\r\n");

            // Content-Length and Content-Type are inserted here later, once the body length is
            // known.
            int insertPoint = request.Length;

            string contentType = "text/html";

            // An explicit type wins over the form default, but any uploaded file later replaces
            // both with multipart/form-data.
            if (httpContentType != null)
                contentType = httpContentType;
            else if ((files != null && files.Length > 0) || (message != null && message.Length > 0))
                contentType = "application/x-www-form-urlencoded";

            if (headers != null)
                foreach (string header in headers)
                    request.Append(header).Append("\r\n");

            request.Append("User-Agent: ").Append(userAgent ?? PelroBex.Licensing.LicenseHelper.Instance().ProductString).Append("\r\n");
            if (username != null)
                request.Append("Authorization: Basic ").Append(StringHelper.GetBase64String(username + ":" + password)).Append("\r\n");
            // Both encodings named here are ones the reply handling below can decode.
            request.Append("Accept-Encoding: gzip,deflate\r\n");
            request.Append("\r\n");

            // ISO-8859-1 encodes each char as one byte, so this is the message's size on the wire.
            byte[] messageBytes = StringHelper.ISO88591.GetBytes(message ?? string.Empty);
            long length = messageBytes.Length;

            // A GUID without hyphens is 32 hex digits, used as the multipart boundary.
            string boundary = Guid.NewGuid().ToString().Replace("-", "");
            byte[][] multipartHeaders = new byte[files != null ? files.Length : 0][];
            byte[] fileSepBytes = new byte[] { 13, 10 };
            byte[] terminatorBytes = StringHelper.ISO88591.GetBytes("--" + boundary + "--\r\n");

            int n = 0;

            if (files != null && files.Length > 0)
            {
                contentType = "multipart/form-data; boundary=" + boundary;
                foreach (HttpUploadFile file in files)
                {
                    StringBuilder multiHeader = new StringBuilder();
                    multiHeader.Append("--").Append(boundary).Append("\r\n");
                    multiHeader.Append("Content-Disposition: form-data; name=\"").Append(file.FieldName);
                    multiHeader.Append("\"; filename=\"").Append(file.FileName).Append("\"\r\n");
                    multiHeader.Append("Content-Type: application/octet-stream\r\n\r\n");
                    multipartHeaders[n] = StringHelper.ISO88591.GetBytes(multiHeader.ToString());
                    // Example: an empty message and one 100-byte file with a 120-byte part header
                    // give 120 + 100 + 2, plus the 38-byte terminator ('--' + 32 + '--\r\n'), for
                    // a Content-Length of 260.
                    length += multipartHeaders[n++].Length + file.Contents.Length + fileSepBytes.Length;
                }
                length += terminatorBytes.Length;
            }

            if (method == HTTP_METHOD_POST)
            {
                // Inserted second at the same point, Content-Length ends up before Content-Type.
                // Only POST gets these lines; GET or HEAD still sends any message and files,
                // without them.
                request.Insert(insertPoint, "Content-Type: " + contentType + "\r\n");
                request.Insert(insertPoint, "Content-Length: " + length + "\r\n");
            }


            request.Append(message);

            n = 0;

            if (files != null && files.Length > 0)
            {
                foreach (HttpUploadFile file in files)
                {
                    request.Append(StringHelper.ISO88591.GetString(multipartHeaders[n++]));
                    // ISO-8859-1 maps each byte to one char and back on encoding, so binary
                    // contents pass unchanged and the byte count from Contents.Length still holds;
                    // reading starts at the stream's current position.
                    request.Append(new StreamReader(file.Contents, StringHelper.ISO88591).ReadToEnd());
                    request.Append(StringHelper.ISO88591.GetString(fileSepBytes));
                }
                request.Append(StringHelper.ISO88591.GetString(terminatorBytes));
            }

            byte[] rawResponse = MakeRequest(uri, StringHelper.ISO88591.GetBytes(request.ToString()), timeout);
            // ISO-8859-1 decoding keeps char indices equal to byte indices; the seeks into
            // rawResponse below rely on it.
            string response = StringHelper.ISO88591.GetString(rawResponse);
            if (response.Length == 0)
                throw new HttpException("The HTTP server returned an empty response");
            // The second space-separated token of the status line: 'HTTP/1.1 200 OK' gives 200.
            HttpStatusCode httpStatusCode = (HttpStatusCode)int.Parse(response.Split('\n')[0].Split(' ')[1]);
            int endOfHeaders = response.IndexOf("\r\n\r\n");
            int endOfHeadersLength = 4;
            if (endOfHeaders == -1)
            {
                endOfHeadersLength = 2;
                endOfHeaders = response.IndexOf("\n\n");
            }
            if (endOfHeaders == -1)
                throw new HttpException("The HTTP server's response was misformed: no header termination");
            // With 'HTTP/1.1 200 OK\r\nA: b\r\n\r\n', the first line is 16 chars with its CR, so
            // the start is 17 and endOfHeaders is 21; the length 21 + 4 - 16 + 1 - 4 = 6 gives 'A:
            // b\r\n', which Trim reduces to 'A: b'.
            string rawHeaders = response.Substring(response.Split('\n')[0].Length + 1, endOfHeaders + endOfHeadersLength - response.Split('\n')[0].Length + 1 - 4);
            string[] splitHeaders = rawHeaders.Trim().Split('\n');
            Dictionary<string, string> headerPairs = new Dictionary<string, string>();
            foreach (string header in splitHeaders)
            {
                // The name is the text before the first colon, and the value starts two chars
                // later, skipping ': '. A line without a colon makes Substring throw. Repeated
                // names are joined with ', '.
                int valueStart = header.IndexOf(':');
                if (headerPairs.ContainsKey(header.Substring(0, valueStart).Trim()))
                {
                    headerPairs[header.Substring(0, valueStart).Trim()] += ", " + header.Substring(valueStart + 2, header.Length - valueStart - 2).TrimEnd('\r');
                }
                else
                {
                    headerPairs.Add(header.Substring(0, valueStart).Trim(), header.Substring(valueStart + 2, header.Length - valueStart - 2).TrimEnd('\r'));
                }
            }

            string ret = null;

            Encoding headerEncoding = StringHelper.ISO88591; //if not explicity mentioned, headers should be self-describing

            // The charset is whatever follows the first '=': 'text/xml; charset=utf-8' gives
            // 'utf-8'. An unknown name makes GetEncoding throw.
            if (headerPairs.ContainsKey("Content-Type") && headerPairs["Content-Type"].IndexOf('=') > -1)
                headerEncoding = Encoding.GetEncoding(headerPairs["Content-Type"].Split('=')[1].Trim());
            // Without Content-Encoding, the whole reply is decoded with the charset and cut at the
            // header index, which matches when the header bytes are ASCII.
            if (headerPairs.ContainsKey("Content-Encoding"))
                if (headerPairs["Content-Encoding"] == "gzip")
                {
                    // The seek uses an index found in the ISO-8859-1 text, which is also the byte
                    // offset of the body.
                    MemoryStream memoryGzipData = new MemoryStream(rawResponse);
                    memoryGzipData.Seek(endOfHeaders + endOfHeadersLength, SeekOrigin.Begin);
                    ret = new StreamReader(new GZipStream(memoryGzipData, CompressionMode.Decompress), headerEncoding).ReadToEnd();
                }
                else if (headerPairs["Content-Encoding"] == "deflate")
                {
                    MemoryStream memoryGzipData = new MemoryStream(rawResponse);
                    memoryGzipData.Seek(endOfHeaders + endOfHeadersLength, SeekOrigin.Begin);
                    ret = new StreamReader(new DeflateStream(memoryGzipData, CompressionMode.Decompress), headerEncoding).ReadToEnd();
                }
                else
                {
                    throw new ApplicationException("Don't know how to interpret content-encoding \"" + headerPairs["Content-Encoding"] + "\"");
                }
            else
                ret = headerEncoding.GetString(rawResponse).Substring(endOfHeaders + endOfHeadersLength);
            
            return new RobustHttpResponse(httpStatusCode, ret, headerPairs, request.ToString(), headerEncoding);
        }

        /// <summary>
        /// Returns the chars between the last '/' and the next '?' after it, or the end:
        /// '/a/b.txt?x=1' has its slash at 2 and '?' at 8, giving 5 chars, 'b.txt'. Without any
        /// '/', IndexOf gets a start of -1 and throws ArgumentOutOfRangeException.
        /// </summary>
        public static char[] ExtractFilenameFromUri(char[] uri)
        {
            int slashPosition = Array.LastIndexOf<char>(uri, '/');
            int questionMarkPosition = Array.IndexOf<char>(uri, '?', slashPosition);
            if (questionMarkPosition == -1)
                questionMarkPosition = uri.Length;

            char[] filename = new char[(questionMarkPosition - slashPosition - 1)];
            Array.ConstrainedCopy(uri, slashPosition + 1, filename, 0, filename.Length);

            return filename;
        }

        /// <summary>
        /// Drops the query string: '/a/b?x=1' gives '/a/b'.
        /// </summary>
        public static string GetFilePathFromRequest(HttpRequest request)
        {
            string rawUrl = request.RawUrl;
            int queryStringLocation = rawUrl.IndexOf('?');
            if (queryStringLocation == -1)
                return rawUrl;
            else
                return rawUrl.Substring(0, queryStringLocation);
        }

        /// <summary>
        /// Gets the hostname for this machine. Some browsers MUST be in the context of a fqdn, so here's its function. Trailing slash not included.
        /// </summary>
        /// <returns>The hostname for the local machine</returns>
        public static string GetHostnameFromRequest(HttpRequest request)
        {
            string url = request.Url.OriginalString;
            int index = url.IndexOf('/');
            return url.Substring(0, url.IndexOf('/', index + 2));
        }

        /// <summary>
        /// Filled from files on first use and shared by all callers; null means not loaded yet or
        /// no file configured.
        /// </summary>
        protected static string[] mCrawlerWildcards = null;
        protected static string[] mIpRanges = null;
        private static readonly object mCrawlerLock = new object();

        /// <summary>
        /// Returns true when the user agent contains a listed crawler string or the IP starts with
        /// a listed prefix. The lock covers only loading; the lists are read afterwards without it.
        /// </summary>
        public static bool IsCrawler(string userAgent, string userIp)
        {
            lock (mCrawlerLock)
            {
                // Only the crawler list is checked, so when no crawler file is configured it stays
                // null, and the settings and the IP file are read again on every call.
                if (mCrawlerWildcards == null)
                {
                    string excludesFilename = null;
                    string ipExcludesFilename = null;

                    if (AppSettingsHelper.HasAppSettings("tornenia/webMetrics", "crawlerExcludes"))
                        excludesFilename = AppSettingsHelper.GetAppSettings("tornenia/webMetrics", "crawlerExcludes");
                    if (AppSettingsHelper.HasAppSettings("tornenia/webMetrics", "ipExcludes"))
                        ipExcludesFilename = AppSettingsHelper.GetAppSettings("tornenia/webMetrics", "ipExcludes");

                    if (excludesFilename != null)
                        mCrawlerWildcards = File.ReadAllLines(AppDomain.CurrentDomain.BaseDirectory + "/" + excludesFilename);
                    if (ipExcludesFilename != null)
                    {
                        mIpRanges = File.ReadAllLines(AppDomain.CurrentDomain.BaseDirectory + "/" + ipExcludesFilename);
                    }
                }
            }

            if (mCrawlerWildcards != null)
                foreach (string crawlerName in mCrawlerWildcards)
                    if (userAgent.Contains(crawlerName))
                        return true;

            if (mIpRanges != null)
                foreach (string userIpRange in mIpRanges)
                    if (userIp.StartsWith(userIpRange))
                        return true;

            return false;
        }

        /// <summary>
        /// Example: 'id=a=b; Path=/; HttpOnly' gives name 'id', value 'a=b', Path '/' and HttpOnly
        /// set. A first part without '=' makes the index throw, and the name is not trimmed.
        /// </summary>
        public static HttpCookie CreateCookieFromHeaderValue(string cookieHeader)
        {
            string[] cookieParts = cookieHeader.Split(';');
            // The value runs to the end of its part, so it may itself hold "=".
            HttpCookie cookie = new HttpCookie(cookieParts[0].Split('=')[0], cookieParts[0].Split(new char[] { '=' }, 2)[1]);
            for (int i = 1; i < cookieParts.Length; i++)
            {
                // Attribute names are case-insensitive.
                string[] keyVal = cookieParts[i].Split(new char[] { '=' }, 2);
                // Attribute values are not trimmed; Expires uses DateTime.Parse with the current
                // culture.
                string key = keyVal[0].Trim().ToLowerInvariant();
                // Expires and Max-Age both set Expires, so whichever comes later wins; Max-Age
                // counts seconds from the local clock. A trailing ';' or any other attribute name,
                // such as SameSite, reaches the throw.
                if (key == "path")
                    cookie.Path = keyVal[1];
                else if (key == "domain")
                    cookie.Domain = keyVal[1];
                else if (key == "expires")
                    cookie.Expires = DateTime.Parse(keyVal[1]);
                else if (key == "max-age")
                    cookie.Expires = DateTime.Now.AddSeconds(int.Parse(keyVal[1]));
                else if (key == "secure")
                    cookie.Secure = true;
                else if (key == "httponly")
                    cookie.HttpOnly = true;
                else
                    throw new ApplicationException("Cannot store pair \"" + cookieParts[i] + "\" in new cookie -- don't know what to do with it");
            }
            return cookie;
        }
    }
}
