using System.Collections.Generic;

namespace PelroBex.Data.Query {
	/**
	 * Profiles a query's average execution time, peak execution time,
	 * minimum execution time and number of invocations.
	 */
	public class QueryAnalyser {
		protected static QueryAnalyser mInstance=new QueryAnalyser();

		public static QueryAnalyser Instance() {
			return mInstance;
		}

		protected Dictionary<string, QueryStat> mStats=new Dictionary<string, QueryStat>();
		protected object mLock=new object();

		protected QueryAnalyser() {}

		/**
		 * @param executionTime milliseconds
		 * @param query The prepared query string.
		 */
		public void ReportQuery(long executionTime, string query) {
			// Every read and write of mStats happens under mLock, with the first report creating
			// the entry. QueryStat is a struct, so the modified copy must be written back to the
			// dictionary.
			lock(mLock) {
				if(!mStats.ContainsKey(query))
					mStats.Add(query, new QueryStat(query, executionTime));
				else {
					QueryStat qs=mStats [ query ];
					if(executionTime>qs.PeakExecutionTime)
						qs.PeakExecutionTime=executionTime;
					if(executionTime<qs.MinimumExecutionTime)
						qs.MinimumExecutionTime=executionTime;
					qs.ExecutionTimeTotal+=executionTime;
					qs.Invocations++;

					mStats [ query ]=qs;
				}
			}
		}

		/// <summary>
		/// The values are copied under mLock, as ReportQuery and Flush change them.
		/// </summary>
		public QueryStat [ ] GetStats() {
			lock(mLock) {
				List<QueryStat> l=new List<QueryStat>(mStats.Values);
				return l.ToArray();
			}
		}

		public void Flush() {
			lock(mLock) {
				mStats.Clear();
			}
		}
	}
}
