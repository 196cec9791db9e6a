/*
 * Defines an application exception that carries only a message, or a message plus the exception
 * that caused it.
 */
using System;

namespace PelroBex.Data.Pool {
	public class EmptyPoolException : System.ApplicationException{

        public EmptyPoolException(string message) : base(message) {
        }

        /// <summary>
        /// Passing the cause to the base constructor keeps it reachable as InnerException, with its
        /// own stack trace.
        /// </summary>
        public EmptyPoolException(string message, Exception innerException) : base(message, innerException) {
        }
    }
}
