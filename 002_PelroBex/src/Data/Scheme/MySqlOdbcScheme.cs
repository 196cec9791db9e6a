using System.Data;
using PelroBex.Data.Search;
using PelroBex.Data.Search.MySql;
using System.Text;

namespace PelroBex.Data.Scheme {
	/**
	 * Handles DbCommand parameters and other data source idiosyncrisies.
	 */
	public class MySqlOdbcScheme : OdbcScheme {
		public MySqlOdbcScheme(string name) :
				base(name) {
		}

		public override string SchemeName {
			get { return "MySQL"; }
		}

		public override SearchTerm GetTextSearchTerm() {
			return new TextSearchTerm();
		}

		/// <summary>
		/// One positional "value" parameter is added per term whose text holds a "?". The order
		/// must match the ? placeholders in the query.
		/// </summary>
		public override void Bind(IDbCommand command, SearchCriteria criteria) {
			SearchTerm term;
			SearchTerm [ ] terms=criteria.GetTerms();

			for(int i=0; i<terms.Length; i++) {
				term=terms [ i ];
				if(term.RendersBind)
					AddParameter(command, "value", term.NormalisedValue);
			}
		}

		public override string CreateNumericBindings(string dml) {
			return PrepareQuery(dml);
		}

		public override string PrepareQuery(string query, SearchCriteria criteria) {
			return base.PrepareQuery(PrepareQuery(query), criteria);
		}

		public override string PrepareQuery(string query) {
			StringBuilder q=new StringBuilder(query.Length);
			q.Append(query);

			// Translates SQL Server and Oracle idioms into MySQL: SYSDATE and GETDATE become NOW,
			// NOLOCK hints are dropped, and trailing @@identity selects are removed. The order
			// matters: the longer " SELECT @@identity id" must go before the shorter patterns.
			// Only an identity select with no leading space gets rewritten to the last-id call.
			q.Replace("SYSDATE", "NOW()");
			q.Replace("GETDATE", "NOW");
			q.Replace("WITH (NOLOCK)", "");
			q.Replace(" SELECT @@identity id", "");
			q.Replace(" SELECT @@identity", "");
			q.Replace("SELECT @@identity", "SELECT LAST_INSERT_ID()");
			return q.ToString();
		}

		public override string PrepareQueryForInsert(string query) {
			return PrepareQuery(query);
		}

		public override bool RequireSeparateStatementForLastId {
			get { return true; }
		}

		/// <summary>
		/// An UPDATE and then a SELECT on a sequence table. Exactly one row must be updated, or the
		/// name is treated as unknown. The same parameter is reused for the SELECT. The two
		/// statements are not atomic.
		/// </summary>
		public override long NextSequenceValue(IDbConnection connection, string sequence) {
			using(IDbCommand command=connection.CreateCommand()) {
				command.CommandText="UPDATE sequence SET nextId = nextId + 1 WHERE name = ? AND @nextId := nextId";

				AddParameter(command, "sequence", (object) sequence);

				if(connection.State!=ConnectionState.Open)
					connection.Open();

				if(command.ExecuteNonQuery()!=1) {
					throw new FactoryActionFailureException("Failed to update sequence for " + sequence + ".");
				}

				command.CommandText="SELECT nextId id from sequence where name = ?";

				IDataReader r=command.ExecuteReader();
				if(!r.Read())
					throw new AutonumberUnavailableException("Failed to find sequence value \"" + sequence + "\".");

				long seq=GetInt64(r, "id");

				r.Close();
				return seq;
			}
		}

		/**
		 * Binding a float value to a parameter using OdbcCommand.Parameters.Add causes
		 * a casting error in that class.  This was the entirety of a work around.
		 */
		public override void AddParameter(IDbCommand command, string parameterName, decimal fieldValue) {
			base.AddParameter(command, parameterName, (object) (float) fieldValue);
		}
	}
}
