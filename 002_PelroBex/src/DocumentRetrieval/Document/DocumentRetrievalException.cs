/*
 * An ApplicationException subclass holding a message, optionally with an inner exception passed to
 * the base as its cause.
 */
using System;

namespace PelroBex.DocumentRetrieval.Document
{
	public class DocumentRetrievalException : ApplicationException
	{
		public DocumentRetrievalException( String message )
			: base( message )
		{}
		public DocumentRetrievalException( String message, Exception e )
			: base( message, e )
		{}
	}
}
