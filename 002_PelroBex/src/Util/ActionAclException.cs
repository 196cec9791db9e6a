/*
 * Derives from ApplicationException, carrying only a message and optionally the exception that
 * caused it.
 */
using System;
namespace PelroBex.Util {
    public class ActionAclException : ApplicationException {
        public ActionAclException(string message) : base(message) {
        }

        public ActionAclException(string message, Exception innerException) : base(message, innerException) {
        }
    }
}
