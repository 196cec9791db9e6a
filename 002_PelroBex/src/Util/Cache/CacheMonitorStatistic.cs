using System;

namespace PelroBex.Util.Cache {
	/// <summary>
	/// Analysed cache statistic of one key.
	/// </summary>
	public struct CacheMonitorStatistic {
		/// <summary>
		/// Constructs a statistics object, and fills in the required parameters.
		/// </summary>
		/// <param name="time">Time analysed. Columnising agent used by CacheMonitor.</param>
		/// <param name="hits">Number of hits.</param>
		/// <param name="misses">Number of misses.</param>
		/// <param name="fetchTime">Fetch time when missed.</param>
		public CacheMonitorStatistic(DateTime time,long hits,long misses,long fetchTime) {
			// FetchTime is the total over all misses for this time slot, not a per-miss mean: 4
			// misses at 5 each give 20.
			Time = time;
			Hits = hits;
			Misses = misses;
			FetchTime = fetchTime;
		}
		/// <summary>Time analysed.</summary>
		public DateTime Time;
		/// <summary>Hits to the cache.</summary>
		public long Hits;
		/// <summary>Misses to the cache, therefore was fetched.</summary>
		public long Misses;
		/// <summary>Time elapsed in fetching from cache source, when miss, overall.</summary>
		public long FetchTime;
	}
}
