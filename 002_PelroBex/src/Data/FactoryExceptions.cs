namespace PelroBex.Data
{
	/// <summary>
	/// Exception that occurrs in the factory objects.
	/// </summary>
	public abstract class FactoryException : System.ApplicationException
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="message">Description of the exception condition.</param>
		public FactoryException(string message) : base(message)
		{}
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="message">Description of the exception condition.</param>
		/// <param name="innerException">Underlying exception.</param>
		public FactoryException(string message, System.Exception innerException) : base(message, innerException)
		{}
	}

	/// <summary>
	/// Exception that occurrs when a required action fails.
	/// </summary>
	public class FactoryActionFailureException : FactoryException
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="message">Description of the exception condition.</param>
		public FactoryActionFailureException(string message) : base(message)
		{}
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="message">Description of the exception condition.</param>
		/// <param name="innerException">Underlying exception.</param>
		public FactoryActionFailureException(string message, System.Exception innerException) : base(message, innerException)
		{}
	}

	/// <summary>
	/// Exception that occurrs where the number of records gotten was unexpected (generally non-zero when it was expected to be zero).
	/// </summary>
	public class GetsReturnedIncorrectNumberException : FactoryException
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="message">Description of the exception condition.</param>
		public GetsReturnedIncorrectNumberException(string message) : base(message)
		{}
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="message">Description of the exception condition.</param>
		/// <param name="innerException">Underlying exception.</param>
		public GetsReturnedIncorrectNumberException(string message, System.Exception innerException) : base(message, innerException)
		{}
	}

    /// <summary>
    /// Exception that occurrs when the requested domain object cannot be found (Requested by id).
    /// </summary>
    public class DomainObjectNotFoundException : FactoryException
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message">Description of the exception condition.</param>
        public DomainObjectNotFoundException(string message)
            : base(message)
        { }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message">Description of the exception condition.</param>
        /// <param name="innerException">Underlying exception.</param>
        public DomainObjectNotFoundException(string message, System.Exception innerException)
            : base(message, innerException)
        { }
    }
}
