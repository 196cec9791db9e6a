/*
 * Reads counter events from data rows, inserts a buffer of them with one command, and computes a
 * count, mean or total over stored events. Both queries come from named DML fragments through
 * GetDml. They run on a connection from ConnectionProvider that is disposed at the end, and they
 * go through mScheme for parameters, bindings and column reads.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

using PelroBex.Data;
using PelroBex.Data.Search;
using PelroBex.Data.Search.Sql;
using PelroBex.Util.Cache;

namespace PelroBex.Util.Performance
{
	public class CounterEventDbFactory
		: DbFactory
    {
		public CounterEventDbFactory(FactoryConfiguration configuration)
            : base(configuration)
		{

		}

        public override Cacheable Read(IDataReader reader)
        {
            CounterEvent cancerEvent = new CounterEvent(
                mScheme.GetInt64(reader,     	"id"),
                mScheme.GetDateTime(reader,     "modified"),
                mScheme.GetNullOrString(reader, "originatingHost"),
                mScheme.GetNullOrString(reader, "originatingClass"),
                mScheme.GetNullOrString(reader, "context"),
                mScheme.GetNullOrString(reader, "counter"),
                mScheme.GetInt64(reader,        "value")
            );

            return cancerEvent;
        }
        
        public void Add(IList<CounterEventFlyweight> buffer) { 
			using (IDbConnection conn = ConnectionProvider.Instance().GetConnection(this))
			{
				IDbCommand cmd = conn.CreateCommand();
				// The text starts with the AddStartUnion fragment and gains one AddRepeatUnion
				// fragment per further item; three items give the start plus two repeats and
				// eighteen parameters, six per item in item order.
				cmd.CommandText = GetDml("AddStartUnion");
                int cmdNum = 0;
                foreach(CounterEventFlyweight i in buffer) {
                    if(cmdNum++ > 0)
    				    cmd.CommandText += GetDml("AddRepeatUnion");  

				    mScheme.AddParameter(cmd, "@originatingHost", i.OriginatingHost);
				    mScheme.AddParameter(cmd, "@originatingClass", i.OriginatingClass);
				    mScheme.AddParameter(cmd, "@context", i.Context);
				    mScheme.AddParameter(cmd, "@counter", i.Counter);
				    mScheme.AddParameter(cmd, "@value", i.Value);
				    mScheme.AddParameter(cmd, "@modified", i.Created);
                }  

				// The scheme rewrites the whole accumulated text after every parameter is added
				// and before the command runs.
				cmd.CommandText = mScheme.CreateNumericBindings(cmd.CommandText);

				if(conn.State != ConnectionState.Open) cmd.Connection.Open();

				int rows = cmd.ExecuteNonQuery();
				
				// Each item must produce exactly one row; any other count throws, and the broker
				// then keeps its buffer.
				if(rows != buffer.Count) throw new FactoryActionFailureException("Inserted " + rows + " of " + buffer.Count + " " + GetType().Name + " objects");
            }
        }

        public long Analyse(
                AnalysisType aType, AnalysisRange aRange, 
                SearchCriteria criteria, 
                long range, DateTime lastFlush)
        {
            using (IDbConnection conn = ConnectionProvider.Instance().GetConnection(this)) {
                IDbCommand cmd = conn.CreateCommand();
                string sql = GetDml("Analyse");

                // Outside OverNx the aggregate replaces {type} directly in the Analyse fragment
                // and runs over every matching row.
                if(aRange != AnalysisRange.OverNx) { 
                    if(aType == AnalysisType.RollingCount) sql = sql.Replace("{type}", "COUNT(id) derived");
                    if(aType == AnalysisType.RollingMean) sql = sql.Replace("{type}", "AVG([value]) derived");
                    if(aType == AnalysisType.RollingTotal) sql = sql.Replace("{type}", "SUM([value]) derived");
                }
            
                if(aRange == AnalysisRange.OverNx) {
                    // OverNx wraps the fragment as a subquery that takes TOP range rows and
                    // aggregates its column x: range 50 with RollingMean gives "SELECT AVG(x)
                    // derived FROM (... TOP 50 [value] x ...) y".
                    if(aType == AnalysisType.RollingCount) sql = "SELECT COUNT(x) derived FROM ("+sql.Replace("{type}", "TOP "+range+" id x")+") y";
                    if(aType == AnalysisType.RollingMean) sql = "SELECT AVG(x) derived FROM ("+sql.Replace("{type}", "TOP "+range+" [value] x")+") y";
                    if(aType == AnalysisType.RollingTotal) sql = "SELECT SUM(x) derived FROM ("+sql.Replace("{type}", "TOP "+range+" [value] x")+") y";
                }
                else if(aRange == AnalysisRange.OverNms) {
                    // The window runs from range milliseconds before the last flush up to the last
                    // flush, so range 60000 gives the minute before it. Dividing ticks by 10000
                    // drops sub-millisecond time from the lower bound. Both terms are added to the
                    // caller's own criteria object.
                    criteria.Add(new SqlSearchTerm("modified", new DateTime(((lastFlush.Ticks/10000L) - range) * 10000L), MatchType.InclusiveMinimum));
                    criteria.Add(new SqlSearchTerm("modified", lastFlush, MatchType.InclusiveMaximum));
                }
            
                cmd.CommandText = mScheme.PrepareQuery(sql, criteria);
                mScheme.Bind(cmd, criteria);
            
                if(conn.State != ConnectionState.Open) cmd.Connection.Open();
                IDataReader reader = cmd.ExecuteReader();
                // Reads only the first row's derived column, as Int64; no row at all throws.
                if(reader.Read()) return mScheme.GetInt64(reader, "derived");
                else throw new ApplicationException("No summary value returned");
            }
        }
	}
}
