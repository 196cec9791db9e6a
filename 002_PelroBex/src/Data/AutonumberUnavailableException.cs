namespace PelroBex.Data
{
    using System;

    /// <summary>
    /// The exception that is thrown in the event that the autonumber mechanism for a given table is unavailable.
    /// </summary>
    public class AutonumberUnavailableException : FactoryException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AutonumberUnavailableException"/> class.
        /// </summary>
        /// <param name="message">
        /// The plain-text message to embed within the exception.
        /// </param>
        public AutonumberUnavailableException(string message) : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AutonumberUnavailableException"/> class.
        /// </summary>
        /// <param name="message">
        /// The plain-text message to embed within the exception.
        /// </param>
        /// <param name="innerException">
        /// The parent exception which caused the generation of this exception.
        /// </param>
        public AutonumberUnavailableException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
