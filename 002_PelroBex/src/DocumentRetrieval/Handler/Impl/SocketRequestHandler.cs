using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using PelroBex.DocumentRetrieval.Document;
using PelroBex.Util;
using PelroBex.Util.Settings;

namespace PelroBex.DocumentRetrieval.Handler.Impl {
    /** Implements client to handle Http Request. */
public class SocketRequestHandler : RequestHandler {
	public static int INTERNAL_BUFFER_SIZE = 1024 * 5;

	protected TcpClient mClient;

	protected DocumentSource mDocumentSource;

	protected string mName;

	protected SocketRequestHandler() { }

	public SocketRequestHandler(string name, TcpClient client) {
		mName = name;
		mClient = client;
	}

	/** returns this Connection's name */
	public string Name { get { return mName; } }

	/** returns document source, loading the configured class on first use. */
	protected DocumentSource GetDocumentSource() {
		// The lock keeps the document source from being created twice when several threads reach
		// this instance's first use together.
		lock (mName) {
			string docSourceClassName;
			if (mDocumentSource != null) return mDocumentSource;
			docSourceClassName = AppSettingsHelper.GetAppSettings(
				"tornenia/documentRetrieval/" + Name + "/requestHandler", "documentSource");
			Type docSourceClass = null;
			try {
				// Passing true makes an unknown class name throw instead of returning null; only
				// FileLoadException is wrapped, other load failures propagate unchanged.
				docSourceClass = Type.GetType(docSourceClassName, true);
			} catch (FileLoadException e) {
				throw new ApplicationException("Couldn't load document source class \"" + docSourceClassName + "\"", e);
			}
			// The source class needs a public constructor taking the handler name as its single
			// argument.
			mDocumentSource = (DocumentSource) docSourceClass.InvokeMember(
				"", BindingFlags.Instance | BindingFlags.Public | BindingFlags.CreateInstance,
				null, null, new object[] { Name });
			return mDocumentSource;
		}
	}

	/** Handles request for this <code>RequestHandler</code>'s <code>Request</code>. Could result
	 *  in reading and writing. */
	public override void HandleRequest() {
		try {
			char[] request = ReadRequest(new StreamReader(mClient.GetStream()));
			if (request == null) {
				StreamWriter out_writer = new StreamWriter(mClient.GetStream());
				out_writer.Write(RESPONSE_ERROR);
				out_writer.Flush();
				return;
			}
			// The raw request text is passed as the uri; method, header and message stay null.
			HandleResponse(null, request, null, null);
		} finally {
			CloseRequest();
		}
	}

	/** reads the request up to INTERNAL_BUFFER_SIZE characters; returns null if it is longer. */
	private char[] ReadRequest(TextReader reader) {
		// One slot beyond the limit lets an over-long request be detected: filling all
		// INTERNAL_BUFFER_SIZE + 1 slots means more than the limit arrived.
		char[] buffer = new char[INTERNAL_BUFFER_SIZE + 1];
		int total = 0;
		int read;
		// Reads until the client ends its stream or the buffer is full, so a client that keeps the
		// connection open without closing its side blocks here.
		while (total < buffer.Length && (read = reader.Read(buffer, total, buffer.Length - total)) > 0) {
			total += read;
		}
		// Over-long requests are rejected whole rather than truncated; HandleRequest answers them
		// with RESPONSE_ERROR.
		if (total > INTERNAL_BUFFER_SIZE) return null;
		char[] request = new char[total];
		Array.Copy(buffer, request, total);
		return request;
	}
	
	/** handles processing. For use with child classes.
	 * @param method the method as defined by http/1.1
	 * @param uri the uri as defined by http/1.1
	 * @param header the header information read from the request
	 * @param message from the message body read from the request (post)
	 * @returns the requested document
	 */
	public override Document.Document HandleProcessing(byte[] method, char[] uri, Dictionary<string, string> header, char[] message) {
		return GetDocumentSource().GetDocument(uri);
	}

	/** handles response/rendering of result of HandleProcessing. Should be closed by calling code. */
	public override void HandleResponse(byte[] method, char[] uri, Dictionary<string, string> header, char[] message) {
		Stream bytes = null;
		StreamWriter out_writer = new StreamWriter(mClient.GetStream());
		try {
			bytes = HandleProcessing(method, uri, header, message).Render(message);
			// A null render result sends an empty response.
			if (bytes != null) bytes.CopyTo(out_writer.BaseStream);
		} catch (DocumentRenderException e) {
			out_writer.Write(RESPONSE_ERROR);
		} catch (DocumentTimeoutException e) {
			out_writer.Write(RESPONSE_ERROR);
		} catch (DocumentRetrievalException e) {
			out_writer.Write(RESPONSE_ERROR);
		} catch (DocumentNotFoundException e) {
			out_writer.Write(RESPONSE_NOT_FOUND);
		} finally {
			// Flushing in finally pushes any error text out before the caller closes the client.
			out_writer.Flush();
		}
	}

	/** close this request */
	public void CloseRequest() {
		mClient.Close();
	}
}
}
