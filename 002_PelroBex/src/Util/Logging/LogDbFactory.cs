/*
 * Maps log rows to Log objects and inserts new ones. Read turns one reader row into a Log by
 * column name through the scheme. Add takes a connection from ConnectionProvider, binds the
 * entry's fields to the "Add" DML and requires exactly one affected row.
 */
using System;
using System.Data;

using PelroBex.Data;
using PelroBex.Util.Cache;

namespace PelroBex.Util.Logging
{
	/// <summary>
	/// Reads and writes Log rows; the "Add" DML inserts one, its values bound in the order
	/// action, objectType, objectId, created, userId, serialisedNewObject, serialisedOldObject,
	/// filename, rawQuery, modified.
	/// </summary>
	public class LogDbFactory
		: DbFactory
    {
		public LogDbFactory(FactoryConfiguration configuration)
            : base(configuration)
		{
		}

        public override Cacheable Read(IDataReader reader)
        {
            // Column names must match the query's result. Action is stored as an int and cast back
            // to LoggedAction, and the five text columns are read through GetNullOrString.
            return new Log(
                mScheme.GetInt64(reader,         "id"),
                mScheme.GetDateTime(reader,      "modified"),
                (LoggedAction)mScheme.GetInt32(reader, "action"),
                mScheme.GetNullOrString(reader,  "objectType"),
                mScheme.GetInt64(reader,         "objectId"),
                mScheme.GetDateTime(reader,      "created"),
                mScheme.GetInt64(reader,         "userId"),
                mScheme.GetNullOrString(reader,  "serialisedNewObject"),
                mScheme.GetNullOrString(reader,  "serialisedOldObject"),
                mScheme.GetNullOrString(reader,  "filename"),
                mScheme.GetNullOrString(reader,  "rawQuery")
            );
        }

        public void Add(Log log) {
			using (IDbConnection conn = ConnectionProvider.Instance().GetConnection(this))
			{
				IDbCommand cmd = conn.CreateCommand();
				// CreateNumericBindings rewrites the template for the scheme. Under schemes that
				// bind by position, the parameters below must stay in the statement's order, or
				// values land in the wrong columns.
				cmd.CommandText = mScheme.CreateNumericBindings(GetDml("Add"));
				mScheme.AddParameter(cmd, "@action", (int)log.Action);
				mScheme.AddParameter(cmd, "@objectType", log.ObjectType);
				mScheme.AddParameter(cmd, "@objectId", log.ObjectId);
				mScheme.AddParameter(cmd, "@created", log.Created);
				mScheme.AddParameter(cmd, "@userId", log.UserId);
				mScheme.AddParameter(cmd, "@serialisedNewObject", log.SerialisedNewObject);
				mScheme.AddParameter(cmd, "@serialisedOldObject", log.SerialisedOldObject);
				mScheme.AddParameter(cmd, "@filename", log.Filename);
				mScheme.AddParameter(cmd, "@rawQuery", log.RawQuery);
				mScheme.AddParameter(cmd, "@modified", log.Modified);

				// The connection is opened only if the provider returned it closed; the using
				// block disposes it afterwards either way.
				if(conn.State != ConnectionState.Open) cmd.Connection.Open();
				// Any affected count other than one, zero included, is reported as a failure.
				if(cmd.ExecuteNonQuery() != 1) throw new FactoryActionFailureException("Failed to add " + GetType().Name + " object");
			}
        }
	}
}
