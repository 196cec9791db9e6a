using System;
using System.Data;

namespace PelroBex.Data.Scheme {
	/**
	 * Base of the schemes that reach their database through OleDb: values are bound by
	 * position, each through a parameter the command creates.
	 */
	public abstract class OleDbScheme : ConnectionScheme {
		protected OleDbScheme(string name) :
				base(name) {
		}

		public override void Bind(IDbCommand command, long[] ids) {
			if (ids.Length == 0) {
				throw new IndexOutOfRangeException("Empty array passed to Bind.");
			}
			foreach (long id in ids) {
				AddParameter(command, "id", id);
			}
		}

		public override void AddParameter(IDbCommand command, string parameterName, object fieldValue) {
			IDbDataParameter parameter = command.CreateParameter();
			parameter.ParameterName = parameterName;
			parameter.Value = fieldValue ?? DBNull.Value;
			command.Parameters.Add(parameter);
		}
	}
}
