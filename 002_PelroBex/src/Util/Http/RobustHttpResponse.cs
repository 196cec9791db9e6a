using System;
using System.Net;
using System.Collections.Generic;
using System.Text;

namespace PelroBex.Util.Http
{

    /// <summary>
    /// Robust HTTP response class, with all the juicy bits of an exchange.
    /// </summary>
    public class RobustHttpResponse
    {

        /// <summary>
        /// HTTP response code constant
        /// </summary>
        protected HttpStatusCode mResponseCode;

        /// <summary>
        /// HTTP response body constant
        /// </summary>
        protected String mBody;

        /// <summary>
        /// HTTP headers constant
        /// </summary>
        protected Dictionary<String,String> mHeaders;

        /// <summary>
        /// HTTP request constant
        /// </summary>
        protected String mRequest;

        /// <summary>
        /// Encoding constant
        /// </summary>
        protected Encoding mEncoding;

        /// <summary>
        /// Create a new instance of RobustHttpResponse
        /// </summary>
        /// <param name="responseCode">HTTP response code</param>
        /// <param name="body">HTTP response body</param>
        /// <param name="headers">HTTP headers</param>
        /// <param name="request">Request method</param>
        /// <param name="encoding">Body encoding</param>
        public RobustHttpResponse( HttpStatusCode responseCode,
                                   String body,
                                   Dictionary<String,String> headers,
                                   String request,
                                   Encoding encoding )
        {
            mResponseCode = responseCode;
            mBody = body;
            // The header dictionary is kept by reference, not copied.
            mHeaders = headers;
            mRequest = request;
            mEncoding = encoding;
        }

        /// <summary>
        /// Create a new instance of RobustHttpResponse
        /// </summary>
        /// <param name="responseCode">HTTP response code</param>
        /// <param name="body">HTTP response body</param>
        /// <param name="headers">HTTP headers</param>
        /// <param name="request">Request method</param>
        public RobustHttpResponse( HttpStatusCode responseCode,
                                   String body,
                                   Dictionary<String,String> headers,
                                   String request )
        {
            mResponseCode = responseCode;
            mBody = body;
            mHeaders = headers;
            mRequest = request;
            // Without an explicit encoding, the body is taken to be ISO-8859-1.
            mEncoding = StringHelper.ISO88591;
        }

        /// <summary>
        /// HTTP response code accessor
        /// </summary>
        public HttpStatusCode ResponseCode
        {
            get
            {
                return mResponseCode;
            }
        }

        /// <summary>
        /// HTTP response body accessor
        /// </summary>
        public String Body
        {
            get
            {
                return mBody;
            }
        }

        /// <summary>
        /// HTTP headers accessor
        /// </summary>
        public Dictionary<String,String> Headers
        {
            get
            {
                return mHeaders;
            }
        }

        /// <summary>
        /// HTTP request method accessor
        /// </summary>
        public String Request
        {
            get
            {
                return mRequest;
            }       
        }

        /// <summary>
        /// Body encoding accessor
        /// </summary>
        public Encoding Encoding
        {
            get
            {
                return mEncoding;
            }
        }

        /// <summary>
        /// Converts request to a readable string form
        /// </summary>
        public override String ToString()
        {

            // Construct headers
            StringBuilder headers = new StringBuilder();
            // This enumerates the headers directly, so ToString throws if the response was built
            // with null headers.
            foreach ( String key in mHeaders.Keys )
            {
                headers.Append( "\tKey: \"" ).Append( key ).Append( "\", value: \"" ).Append( mHeaders[key] ).Append( "\"\n" );
            }

            // Construct rest
            String response = "Request:\n" + mRequest + "\nResponseCode \"" + (int)mResponseCode + "\" , headers:\n" + headers.ToString() + "Body:\n" + mBody;

            // All done...
            return response;
        }

    }

}
