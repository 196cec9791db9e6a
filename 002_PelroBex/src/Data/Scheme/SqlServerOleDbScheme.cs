/*
 * An OLE DB scheme named SqlServer, allowing 2080 binds per statement, that reads the next value
 * of a named sequence. NextSequenceValue opens the connection if it is closed, runs a one-row
 * query and returns its id column as a long. It throws AutonumberUnavailableException when no row
 * comes back.
 */
using System;
using PelroBex.Data.Search;
using System.Data;
using System.Text.RegularExpressions;

namespace PelroBex.Data.Scheme
{
	public class SqlServerOleDbScheme : OleDbScheme
	{
		public SqlServerOleDbScheme(string name) : base(name) {}
		public override int MaxBindsInStatement { get { return 2080; } }

		public override string SchemeName { get { return "SqlServer"; } }

		public override SearchTerm GetTextSearchTerm()
		{
			throw new ApplicationException("Not implemented!");
		}

		public override long NextSequenceValue(IDbConnection connection, string sequence)
		{
			// The name is spliced into the SQL text, so only letters, digits, underscores and dots
			// pass; a null name skips the check.
			if (sequence != null && !Regex.IsMatch(sequence, "^[A-Za-z0-9_.]*$"))
				throw new ArgumentException("Invalid sequence name \"" + sequence + "\".");

			using (IDbCommand command = connection.CreateCommand())
			{
				command.CommandText = "SELECT " + sequence + "Seq.nextval id FROM dual";
				if (connection.State != ConnectionState.Open)
					connection.Open();
				IDataReader odr = command.ExecuteReader();
				
				if (!odr.Read())
					throw new AutonumberUnavailableException("Failed to find sequence value \"" + sequence + "\".");

				long id = (long) GetDecimal(odr, "id");
				
				odr.Close();
				
				return id;
			}
		}
	}
}
