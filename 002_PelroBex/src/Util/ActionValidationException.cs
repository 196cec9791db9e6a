/*
 * An ApplicationException subclass with just a message constructor and one that chains an inner
 * exception.
 */
using System;
namespace PelroBex.Util {
    public class ActionValidationException : ApplicationException {
        public ActionValidationException(string message) : base(message) {
        }

        public ActionValidationException(string message, Exception innerException) : base(message, innerException) {
        }
    }
}
