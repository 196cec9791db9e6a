namespace PelroBex.DocumentRetrieval.Document
{
    /// <summary>
    /// A exception generated from the act of writing;
    /// </summary>
    public class DocumentRenderException : System.ApplicationException
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message">Description of the exception condition.</param>
        public DocumentRenderException(string message) : base(message)
        { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message">Error message</param>
        /// <param name="e">Inner exception</param>
        public DocumentRenderException(string message, System.Exception e) : base(message, e)
        { }
    }
}
