using System;
using System.Collections.Generic;

namespace PelroBex.Util.Cache {

	/// <summary>
	/// !!! Not used. Too heavy. See CacheMonitor instead.
	/// Statistically analyses a cache with a specified TKey.
	/// </summary>
	/// <typeparam name="T">Specified TKey type used by Cache.</typeparam>
	[Obsolete("Not used, too heavy. See CacheMonitor instead.")]
	public class CacheStatistics<T> {

		/// <summary>
		/// Determines, overridable, whether to monitor the cache for its own statistics.
		/// </summary>
		public const bool STATISTICS_GATHERING_ENABLED = false;

		/// <summary>
		/// Constructs a cache statistics analyser.
		/// </summary>
		public CacheStatistics() {
			// SortedDictionary needs T to be comparable, or the default comparer throws when a
			// second key is added.
			mMfuHitKeys = new SortedDictionary<T,long>();
			mMfuHitKeysFetchTime = new SortedDictionary<T,long>();
			mMfuMissKeys = new SortedDictionary<T,long>();
			mMfuMissKeysFetchTime = new SortedDictionary<T,long>();
		}

		/// <summary>
		/// Analyses a key in the cache based on all records so far.
		/// </summary>
		/// <param name="key">Key to analyse</param>
		/// <returns>Corresponding analysed key set.</returns>
		public CacheStatistic Analyse(T key) {
			CacheStatistic cs = new CacheStatistic();
			if (mMfuHitKeys.ContainsKey(key)) {
				cs.Hits = mMfuHitKeys[key];
				// Integer division truncates the mean: 3 hits totalling 10 give 3. Hits is at
				// least 1 whenever the key exists, so there is no division by zero.
				cs.HitMeanFetchTime = mMfuHitKeysFetchTime[key]/cs.Hits;
			}
			if (mMfuMissKeys.ContainsKey(key)) {
				cs.Misses = mMfuMissKeys[key];
				cs.MissMeanFetchTime = mMfuMissKeysFetchTime[key]/cs.Misses;
			}
			return cs;
		}

		/// <summary>
		/// Returns the most recent keys requested.
		/// </summary>
		/// <returns>A stack of all most recently used keys. Count is the size of recent keys monitored.</returns>
		public Stack<T> TopMruKeys() {
			// Returns the live stack without copying and without locking. It grows on every access
			// and is only cleared by Flush.
			return mMruKeys;
		}

		/// <summary>
		/// Updates statistics on an access.
		/// </summary>
		/// <param name="key">Key accessed.</param>
		/// <param name="hit">Whether it was a miss or hit</param>
		/// <param name="fetchTime">How long it took</param>
		protected void UpdateStatistics(T key,bool hit,long fetchTime) {
			// The count and fetch-time dictionaries are updated under one lock so they stay in
			// step, which Analyse depends on.
			lock (mLockObject) {
				if (hit) {
					if (!mMfuHitKeys.ContainsKey(key)) {
						mMfuHitKeys.Add(key,1);
						mMfuHitKeysFetchTime.Add(key,fetchTime);
					} else {
						mMfuHitKeys[key]++;
						mMfuHitKeysFetchTime[key]+=fetchTime;
					}
				} else {
					if (!mMfuMissKeys.ContainsKey(key)) {
						mMfuMissKeys.Add(key,1);
						mMfuMissKeysFetchTime.Add(key,fetchTime);
					} else {
						mMfuMissKeys[key]++;
						mMfuMissKeysFetchTime[key]+=fetchTime;
					}
				}
				mMruKeys.Push(key);
			}
		}

		/// <summary>
		/// Clears all valid statistics.
		/// </summary>
		public void Flush() {
			lock (mLockObject) {
				mMfuHitKeys.Clear();
				mMfuHitKeysFetchTime.Clear();
				mMfuMissKeys.Clear();
				mMfuMissKeysFetchTime.Clear();
				mMruKeys.Clear();
			}
		}

		#region Fields
		protected SortedDictionary<T,long> mMfuHitKeys;
		protected SortedDictionary<T,long> mMfuHitKeysFetchTime;
		protected SortedDictionary<T,long> mMfuMissKeys;
		protected SortedDictionary<T,long> mMfuMissKeysFetchTime;
		protected Stack<T> mMruKeys = new Stack<T>();
		protected object mLockObject = new object();
		#endregion
	}
}
