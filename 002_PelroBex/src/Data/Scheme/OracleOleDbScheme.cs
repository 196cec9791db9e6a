/*
 * Oracle scheme over OLE DB: it supplies an InterMediaSearchTerm for text search and takes new ids
 * from an Oracle sequence derived from the given name.
 */
using System.Data;
using PelroBex.Data.Search;
using PelroBex.Data.Search.Oracle;

namespace PelroBex.Data.Scheme {
	/**
	 * Handles DbCommand parameters and other data source idiosyncrisies.
	 */
	public class OracleOleDbScheme : OleDbScheme {
		public OracleOleDbScheme(string name) :
				base(name) {
		}

		public override string SchemeName {
			get { return "Oracle"; }
		}

		public override SearchTerm GetTextSearchTerm() {
			return new InterMediaSearchTerm();
		}

		public override long NextSequenceValue(IDbConnection connection, string sequence) {
			using(IDbCommand command=connection.CreateCommand()) {
				// "Seq" is appended to the name, so "order" reads orderSeq.nextval; the name is
				// joined into the SQL text, not bound.
				command.CommandText="SELECT " + sequence + "Seq.nextval id FROM dual";
				if(connection.State!=ConnectionState.Open)
					connection.Open();

				IDataReader r=command.ExecuteReader();
				if(!r.Read())
					throw new AutonumberUnavailableException("Failed to find sequence value \"" + sequence + "\".");

				// The sequence value is read as a decimal and narrowed to long.
				long seq=(long) GetDecimal(r, "id");
				r.Close();
				return seq;
			}
		}
	}
}
