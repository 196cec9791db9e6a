/*
 * An ApplicationException subclass with just a message constructor and one that chains an inner
 * exception.
 */
using System;
namespace PelroBex.Util {
    public class ActionNotFoundException : ApplicationException {
        public ActionNotFoundException(string message) : base(message) {
        }

        public ActionNotFoundException(string message, Exception innerException) : base(message, innerException) {
        }
    }
}
