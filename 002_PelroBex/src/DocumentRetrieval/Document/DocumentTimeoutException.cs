  using System;

  namespace PelroBex.DocumentRetrieval.Document
  {
    /// <summary>Indicates that a <see cref="Document" /> timed out.</summary>
    /// <remarks>Indicates one of two types of timeouts that may have occurred: either the process
    /// was given no further opportunity to run because of blocking database calls, or
    /// a read failed because despite the database appearing to be available an assumption
    /// was made that it was not, or that it was but because of a blocking database call
    /// that we were waiting for the call to return from so it was not alive).</remarks>
    public class DocumentTimeoutException : ApplicationException
    {
      /// <summary>A constructor.</summary>
      /// <param name="message">The error message to use.</param>
      public DocumentTimeoutException( String message )
        : base( message )
      { }
    }
  }
