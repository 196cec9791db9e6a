  using System;
  using System.Data;
  using System.Data.SqlClient;

  namespace PelroBex.Data.Exports
  {
    /// <summary>Defines a general abstract class to export tables from
    /// one database.</summary>
    public abstract class TableExporter
    {
      /// <summary>A constructor.</summary>
      /// <param name="connection">The connection to export to.</param>
      public TableExporter( IDbConnection connection )
      {
        // The target connection is kept for the exporter's lifetime and is not opened or disposed
        // by this class.
        mConnection = connection;
      }

      /// <summary>Writes to the target connection using the supplied
      /// scheme, table name and number of ID tokens.</summary>
      /// <param name="scheme">The scheme to open a connection to.</param>
      /// <param name="tableName">The table to insert into.</param>
      /// <param name="dml">The SQL statement from which to generate a
      /// <code>IDataReader</code>.</param>
      /// <param name="ids">The IDs to use when extracting rows.</param>
      public abstract void Write( String scheme, String tableName, String dml, long[] ids );

      /// <summary>The connection to export to.</summary>
      protected IDbConnection mConnection;
    }
  }
