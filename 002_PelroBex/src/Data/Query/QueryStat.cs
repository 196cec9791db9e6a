/*
 * Holds the running timing figures for one prepared query; the constructor counts the first call,
 * so invocations start at one and all three times start equal.
 */
using System;

namespace PelroBex.Data.Query {
	[Serializable()]
	public struct QueryStat {
		public string Query;
		public long Invocations;
		public long ExecutionTimeTotal;
		public long PeakExecutionTime;
		public long MinimumExecutionTime;

		public QueryStat(string query, long executionTime) {
			Query=query;
			Invocations=1;
			ExecutionTimeTotal=executionTime;
			PeakExecutionTime=executionTime;
			MinimumExecutionTime=executionTime;
		}
	}
}
