using System;
using System.IO;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Web;
using System.Text;
using System.Security.Principal;
using System.Timers;
using PelroBex.DocumentRetrieval;
using PelroBex.DocumentRetrieval.Handler;
using PelroBex.DocumentRetrieval.Document;
using PelroBex.Util.Settings;
using PelroBex.DocumentRetrieval.Document.Impl;

namespace PelroBex.DocumentRetrieval.Handler.Impl
{
    /// <summary>
    /// Handles debug requests, for HTTP/1.1 requests with the a GET or HEAD method on the /debug HTTO
    /// path.
    /// </summary>
    public class HttpDebugRequestHandler
        : HttpRequestHandler
    {

        /// <summary>
        /// Do nothing
        /// </summary>
        protected HttpDebugRequestHandler()
        {
        }

        /// <summary>
        /// Enstance a new HttpRequestHandler, calls superclasses constructor to get everything bootstrapped. The 
        /// HttpRequestHandler classes run in its own thread.
        /// </summary>
        /// <param name="name">The name for the request handler (used for the server's acls)</param>
        /// <param name="connection">The connection to serve on and close</param>
        public HttpDebugRequestHandler( String name, 
            TcpClient client )
            : base( name, client )
        {

            // All done
            return;
        }

        /// <summary>
        /// Handle processing
        /// </summary>
        /// <param name="method">HTTP method</param>
        /// <param name="uri">URI</param>
        /// <param name="header">Headers</param>
        /// <param name="message">Message body</param>
        public override Document.Document HandleProcessing( byte[] method,
                                           char[] uri,
                                           Dictionary<String,
                                           String> header,
                                           char[] message )
        {

            // Build a buffered document
            return new Document.Document(

                delegate( char[] parameters )
                {

                    // The body is built on each render from the header dictionary captured by this
                    // closure, not at construction time.
                    StringBuilder unNaively = new StringBuilder();

                    unNaively.Append( "<html><pre>" );
                    // Headers are listed in whatever order the dictionary enumerates them, which
                    // is not necessarily the order they arrived in.
                    foreach ( String name in header.Keys )
                    {
                        // Both header names and values are HTML-encoded, so header text sent by
                        // the client is shown as text and not interpreted as markup.
                        unNaively.Append( HttpUtility.HtmlEncode( name ) + ": " + HttpUtility.HtmlEncode( header[name] ) );
                        unNaively.Append( "<br/>" );
                    }
                    unNaively.Append( "</pre></html>" );

                    // Encoding.Default is the machine's ANSI code page, so characters outside it
                    // are replaced in the output.
                    return new MemoryStream( Encoding.Default.GetBytes( unNaively.ToString() ) );
                },

                delegate
                {
                    return -1L;
                } );
        }

    }

}
