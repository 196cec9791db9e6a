namespace PelroBex.Data.Scheme {
	/**
	 * Base of the schemes that reach their database through Odbc: values are bound by
	 * position, each through a parameter the command creates (ConnectionScheme's binding).
	 */
	public abstract class OdbcScheme : ConnectionScheme {
		protected OdbcScheme(string name) :
				base(name) {
		}
	}
}
