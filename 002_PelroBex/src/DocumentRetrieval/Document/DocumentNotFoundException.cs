/*
 * An ApplicationException subclass that adds nothing beyond a message and an optional inner
 * exception.
 */
namespace PelroBex.DocumentRetrieval.Document {
    public class DocumentNotFoundException : System.ApplicationException {
        public DocumentNotFoundException(string message) : base(message) {
        }

        public DocumentNotFoundException(string message, System.Exception e) : base(message, e) {
        }
    }
}
