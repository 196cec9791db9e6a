using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Text;

using PelroBex.Data;
using PelroBex.Data.Search;
using PelroBex.Data.Query;

namespace PelroBex.Data.Scheme
{
	/// <summary>
	/// Requires SQL Server and requires that you use the System.Data.SqlClient Client, for this
	/// reason it's better to use in Enterprise applications but is a negative for decoupling like
	/// <see cref="NoDbScheme" />
	/// </summary>
	public class SqlServerSqlClientScheme : ConnectionScheme 
	{
		public SqlServerSqlClientScheme( string name ) : base( name )
		{ }

		public override string SchemeName
		{
			get
			{
				return "SqlServer";
			}
		}

		public override SearchTerm GetTextSearchTerm()
		{
			return new Data.Search.Sql.SqlSearchTerm();
		}

		public override void AddParameter( IDbCommand command, string parameterName, object fieldValue )
		{
			// parameterName is ignored. Each parameter is named @ plus the current count, so
			// parameters must be added in the order of their @0, @1... placeholders. A null value
			// is sent as DBNull.
			SqlCommand cmd;

			// Only the exact wrapper type is unwrapped. Anything else must itself be a SqlCommand,
			// or the cast throws.
			if( command.GetType() == typeof( AbstractedDatasourceCommand ) )
				cmd = (SqlCommand)((AbstractedDatasourceCommand)command).UnderlyingCommand;
			else
				cmd = (SqlCommand)command;

			// cast the command to a SqlCommand and add parameter to collection
			cmd.Parameters.AddWithValue( "@" + cmd.Parameters.Count, fieldValue == null ? DBNull.Value : fieldValue );
		}

		public override void AddParameter( 
			IDbCommand command, 
			string parameterName, 
			DateTime fieldValue )
		{
			// DateTime.MinValue is sent as NULL. DateTime.MaxValue maps to SqlDateTime.MaxValue
			// because it lies past SQL Server's datetime range. The object cast picks the other
			// overload, so this one does not recurse.
			if( fieldValue == DateTime.MinValue )
				AddParameter( command, parameterName, null );
			else if( fieldValue == DateTime.MaxValue )
				AddParameter( command, parameterName, SqlDateTime.MaxValue );
			else
				AddParameter( command, parameterName, (object)fieldValue );
		}

		public override string CreateNumericBindings( string dml )
		{
			StringBuilder buff = new StringBuilder();

			buff.Append( dml );

			for( int c = 0, i = 0; c < buff.Length; c++ )
                if( buff[c] == '?' )
                {
					buff[c] = '@';
					// The inserted digits are scanned next and, not being '?', are passed over.
					buff.Insert( c + 1, i++ );
                }

			return buff.ToString();
		}

		public override string PrepareQuery( string query, SearchCriteria criteria )
		{
			return PrepareQuery( base.PrepareQuery( query, criteria ) );
		}

		public override string PrepareQuery( string query )
		{
			int copy;
			// Each pass replaces the first remaining '?', so placeholders are numbered left to
			// right from @0.
			for( int i = 0; ( copy = query.IndexOf('?' ) ) > -1; i++ )
			{
				query = query.Remove( copy, 1 );
				query = query.Insert( copy, "@" + i );
			}

			query = query.Replace( "SYSDATE", "GETDATE()" );

			// Colons work in one implementation and not the other. I don't care which, swap them all.
			query = query.Replace( ':', '@' );

			return query;
		}

		public override string PrepareQueryForInsert( string query )
		{
			return PrepareQuery( query );
		}

		public override string PrepareQuery( string query, int size )
		{
			int startInIndex = query.IndexOf( "{" );
			int endInIndex = query.IndexOf( "}" );

			if( endInIndex < startInIndex || startInIndex == -1 || endInIndex == -1 )
				throw new ApplicationException( "Couldn't prepare query with improperly formatted SQL statement. Bind area should be between two curly brackets: \"" + query + "\"" );

			// Zero is rejected because an empty loop would leave nothing for the trailing " OR "
			// removal.
			if( size == 0 )
				throw new ApplicationException( "Couldn't prepare query. No values to bind" );

			StringBuilder buff = new StringBuilder();

			string zone = query.Substring( startInIndex, endInIndex - startInIndex + 1 );
			// do this so we can return the column name that was passed in only
			string column = query.Substring( startInIndex + 1, endInIndex - startInIndex - 1 );
	
			int numEntriesLeft = size;

			while( numEntriesLeft > 0 )
			{
				buff.Append( column + " IN (" );

				int in_cnt = MaxValuesInStatement;

				if( numEntriesLeft < in_cnt )
                    in_cnt = numEntriesLeft;

				// Bind numbers the ids across all chunks, so each chunk goes on from the last.
				for( int j = 0; j < in_cnt; j++ )
                    buff.Append( "@" + ( size - numEntriesLeft + j ) + ", " );

				numEntriesLeft -= in_cnt;

				// Drops the ", " after the last bind of this chunk.
				buff.Remove( buff.Length - 2, 2 );

				buff.Append( ") OR " );
			}

			// Drops the final " OR ", which is four characters.
			buff.Remove( buff.Length - 4, 4 );

			// Replace swaps every occurrence of the braced text, braces included.
			return query.Replace( zone, buff.ToString() );
		}

		public override void Bind( IDbCommand command, SearchCriteria criteria )
		{
			// Only terms whose RendersBind is true get a parameter, so the count matches the '?'
			// marks. AddParameter ignores the name passed here.
			for( int i = 0; i < criteria.GetTerms().Length; i++ )
			{
				if( criteria.GetTerms()[i].RendersBind )
					AddParameter( command, "@" + i, criteria.GetTerms()[i].NormalisedValue );
			}
		}

		public override void Bind( IDbCommand command, long[] ids )
		{
			SqlCommand cmd;

			if( command.GetType() == typeof( AbstractedDatasourceCommand ) )
				cmd = (SqlCommand)((AbstractedDatasourceCommand)command).UnderlyingCommand;
			else
				cmd = (SqlCommand)command;

			if( ids.Length == 0 )
				throw new IndexOutOfRangeException( "Empty array passed to Bind.");

			// Names start at @0 whatever the command already holds. This matches
			// PrepareQuery(query, size) when size equals ids.Length.
			for( int i = 0; i < ids.Length; i++ )
			{
				cmd.Parameters.Add( "@" + i, SqlDbType.BigInt );
				cmd.Parameters[cmd.Parameters.Count - 1].Value = ids[i];
			}
		}

		public override int MaxBindsInStatement
		{
			get
			{
				/// SQL Server can theoretically accept 2,100 parameters and we allow 1000 to be used in an IN clause currently.
				/// So 100 here should be OK.
				return 100;
			}
		}

		public override long NextSequenceValue( IDbConnection connection, string sequence )
		{
			long next = -1;

			// A connection opened here is left open for the caller.
			if ( connection.State != ConnectionState.Open )
				connection.Open();

			// The read and the increment are one transaction; an unknown sequence rolls it back.
			using( IDbTransaction transaction = connection.BeginTransaction() )
			{
				IDbCommand command = connection.CreateCommand();
				try
				{
					command.Transaction = transaction;
					// The row stays locked until the increment commits, so no other caller reads it.
					command.CommandText = "SELECT sequence FROM sequence WITH (UPDLOCK) WHERE id = @table";
					( (SqlCommand)command ).Parameters.AddWithValue( "table", sequence );

					IDataReader reader = command.ExecuteReader();

					if( ! reader.Read() )
					{
						reader.Close();
						throw new AutonumberUnavailableException( "Failed to find sequence value \"" + sequence + "\"." );
					}

					// Returns the value from before the increment: a stored 41 is returned and 42
					// is left. The column is read as a 32-bit integer.
					next = reader.GetInt32( 0 );

					reader.Close();
				}
				finally
				{
					if( command != null )
						command.Dispose();
				}

				command = connection.CreateCommand();
				try
				{
					command.Transaction = transaction;
					command.CommandText = "UPDATE sequence SET sequence = sequence + 1 WHERE id = @table";
					( (SqlCommand)command ).Parameters.AddWithValue( "table", sequence );				
					command.ExecuteNonQuery();
				}
				finally
				{
					if( command != null )
						command.Dispose();
				}

				transaction.Commit();
			}

			return next;
		}
	}
}
