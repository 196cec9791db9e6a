/*
 * Derives from ApplicationException, carrying only a message and optionally the exception that
 * caused it.
 */
using System;
namespace PelroBex.Util {
    public class ActionException : ApplicationException {
        public ActionException(string message) : base(message) {
        }

        public ActionException(string message, Exception innerException) : base(message, innerException) {
        }
    }
}
