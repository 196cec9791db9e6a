/*
 * Supplies empty documents: every identifier yields a zero-length stream and a length of zero, and
 * the source name is ignored.
 */
using System.IO;

namespace PelroBex.DocumentRetrieval.Document.Impl
{
	/// <summary>
	/// Used for testing purposes
	/// </summary>
	public class EmptyDocumentSource : DocumentSource
	{
		public EmptyDocumentSource(string name)
		{}
		
		public Document GetDocument(char[] identifier)
		{
			Document.RenderMethod nm = delegate(char[] parameters)
			{
				return new MemoryStream (new byte[]{});
			};
			Document.LengthMethod ln = delegate()
			{
				return 0;
			};
			return new Document(nm, ln);
		}
	}
}
