namespace PelroBex.Util.Cache
{
	/// <summary>
	/// Define a struct that allows us to track the hit rate and average fetch time for the cached objects
	/// broken down by quartile
	/// </summary>
	public struct CacheStatistic
	{
		/// <summary>
		/// The nth least-recently-used item in the cache
		/// </summary>
		public long MruIndex;
	
		/// <summary>
		/// How many times a consumer has requested this item and it's been in the cache
		/// </summary>
		public long Hits;
	
		/// <summary>
		/// The average time taken in milliseconds to load a cache hit
		/// </summary>
		public long HitMeanFetchTime;
	
		/// <summary>
		/// How many times a consumer has requested this item and it hasn't been in the cache (and has therefore been loaded from persistence)
		/// </summary>
		public long Misses;
	
		/// <summary>
		/// The average time taken in milliseconds to load a cache miss
		/// </summary>
		public long MissMeanFetchTime;
	}
}
