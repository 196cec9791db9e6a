/*
 * SQLite scheme: it uses the MySQL-style text search term, binds id lists as positional parameters
 * and caps each statement at 100 binds and 100 values.
 */
using System;
using System.Data;
using PelroBex.Data.Search;
using PelroBex.Data.Search.MySql;
using System.Data.SQLite;

namespace PelroBex.Data.Scheme {
	/**
	 * Handles DbCommand parameters and other data source idiosyncrisies.
	 */
	public class SqliteScheme : ConnectionScheme {
		protected object mLockObject = new object();

		public SqliteScheme(string name) :
				base(name) {
		}

		public override string SchemeName {
			get { return "SQLite"; }
		}

		public override SearchTerm GetTextSearchTerm() {
			return new TextSearchTerm();
		}

		public override long NextSequenceValue(IDbConnection connection, string sequence) {
			throw new Exception("The method or operation is not implemented.");
		}

		/// <summary>
		/// Each id becomes one unnamed SQLiteParameter in array order, so the statement needs one
		/// positional placeholder per id; an empty array throws IndexOutOfRangeException before
		/// anything is added.
		/// </summary>
		public override void Bind(IDbCommand command, long[] ids) {
			IDbCommand temp = command;

			if (ids.Length == 0) {
				throw new IndexOutOfRangeException("Empty array passed to Bind.");
			}
			foreach (long i in ids) {
				SQLiteParameter para = new SQLiteParameter();
				para.Value = i;
				temp.Parameters.Add(para);
			}
		}

		public override void AddParameter(IDbCommand command, string parameterName, object fieldValue) {
			if (fieldValue != null) {
				// This is an exact-type check: a long is bound as its decimal text, e.g. 42 as
				// "42", while int, null and every other value are bound as given.
				if (fieldValue.GetType() == typeof(long)) {
					command.Parameters.Add(
					new SQLiteParameter(parameterName, fieldValue.ToString()));
				} else {
					command.Parameters.Add(
					new SQLiteParameter(parameterName, fieldValue));				}
			} else {
				command.Parameters.Add(
					new SQLiteParameter(parameterName, fieldValue));
			}
		}

		public override int MaxBindsInStatement {
			get { return 100; }
		}

		public override int MaxValuesInStatement {
			get { return 100; }
		}
	}
}
