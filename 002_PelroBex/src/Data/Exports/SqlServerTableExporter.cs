  using System;
  using System.Data;
  using System.Data.SqlClient;

  namespace PelroBex.Data.Exports
  {
    /// <summary>Provides a means to use the SqlBulkCopy class to copy
    /// tables in a streaming fashion.</summary>
    public class SqlServerTableExporter : TableExporter
    {
      /// <summary>A constructor.</summary>
      /// <param name="connection">The connection to export to.</param>
      public SqlServerTableExporter( SqlConnection connection )
      : base( connection )
      { }

      /// <summary>Writes to the target connection using the supplied
      /// scheme, table name and number of ID tokens.</summary>
      /// <param name="schemeName">The scheme to open a connection to.</param>
      /// <param name="tableName">The table to insert into.</param>
      /// <param name="dml">The SQL statement from which to generate a
      /// <code>IDataReader</code>.</param>
      /// <param name="ids">The IDs to use when extracting rows.</param>
      public override void Write( String schemeName, String tableName, String dml, long[] ids )
      {
        // Only the source connection is disposed here; the target connection belongs to the caller
        // and must already be open for SqlBulkCopy.
        using( IDbConnection source = ConnectionProvider.Instance().GetConnection( schemeName ) )
        {
          ConnectionScheme scheme = ConnectionProvider.GetScheme( schemeName );

          source.Open();

          IDbCommand command = source.CreateCommand();

          // With IDs, the query is prepared for exactly ids.Length placeholders before they are
          // bound; an empty array still takes this branch.
          if( ids != null )
          {
            command.CommandText = scheme.PrepareQuery( dml, ids.Length );
            scheme.Bind( command, ids );
          }
          else
            command.CommandText = scheme.PrepareQuery( dml );

          // The reader streams rows straight into the bulk copy, so the whole table is never held
          // in memory.
          IDataReader reader = command.ExecuteReader();

          using( SqlBulkCopy copy = new SqlBulkCopy( (SqlConnection)mConnection ) )
          {
            // Source columns are mapped to the destination by position, since no column mappings
            // are set.
            copy.DestinationTableName = tableName;
            copy.WriteToServer( reader );
          }

          // If WriteToServer throws, the reader is left to be closed when the source connection is
          // disposed.
          reader.Close();
        }
      }
    }
  }
