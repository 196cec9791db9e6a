namespace PelroBex.DocumentRetrieval.Document
{
	/// <summary>
	/// Interface that defines a method of retrieving a Document based on its identifier
	/// 
	/// Naturally, the retrieval mechanism const refers to the outside world; if the request is "index.aspx", a hashtable could be consulted, to eliminate the need to poke at the filesystem
	/// </summary>
	public interface DocumentSource
	{
		Document GetDocument(char[] identifier);
	}
}
