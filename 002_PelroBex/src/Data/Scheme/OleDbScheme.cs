namespace PelroBex.Data.Scheme {
	/**
	 * Base of the schemes that reach their database through OleDb: values are bound by
	 * position, each through a parameter the command creates (ConnectionScheme's binding).
	 */
	public abstract class OleDbScheme : ConnectionScheme {
		protected OleDbScheme(string name) :
				base(name) {
		}
	}
}
