/*
 * Counts cache hits, misses and fetch time per second of local time, in a list of buckets with the
 * newest first at index 0. It keeps at most RETAINED_HISTORY_SIZE buckets. A zero bucket is added
 * at construction, so index 0 always exists. UpdateStatistics adds to the newest bucket or starts
 * a new one, and the readers return copies of buckets or sums over whole-second windows. Every
 * access to the list holds mLockObject.
 */
using System;
using System.Collections.Generic;
using PelroBex.Data;
using PelroBex.Data.Search;
using PelroBex.Util;
using PelroBex.Util.Http;
using PelroBex.Util.Settings;

namespace PelroBex.Util.Cache {
	public class CacheMonitor {
		public const bool STATISTICS_GATHERING_ENABLED = true;
		/// <summary>
		/// Ten buckets cover ten distinct seconds that saw updates, and those seconds are not
		/// always consecutive.
		/// </summary>
		protected static int RETAINED_HISTORY_SIZE = 10;
		protected object mLockObject = new object();
		protected List<CacheMonitorStatistic> mMonitorData = new List<CacheMonitorStatistic>();

		public CacheMonitor() {
			mMonitorData.Add(new CacheMonitorStatistic(DateTime.Now, 0, 0, 0));
		}

		protected void UpdateStatistics(long hits, long misses) {
			UpdateStatistics(hits, misses, 0);
		}

		protected void UpdateStatistics(long hits, long misses, long fetchTime) {
			DateTime now;

			now = DateTime.Now;
			lock (mLockObject) {
				// An update in the same calendar second as the newest bucket, compared field by
				// field with milliseconds ignored, adds to that bucket.
				if (now.Year == mMonitorData[0].Time.Year
					&& now.DayOfYear == mMonitorData[0].Time.DayOfYear
					&& now.Hour == mMonitorData[0].Time.Hour
					&& now.Minute == mMonitorData[0].Time.Minute
					&& now.Second == mMonitorData[0].Time.Second) {
					CacheMonitorStatistic monitorData = mMonitorData[0];
					monitorData.Hits += hits;
					monitorData.Misses += misses;
					monitorData.FetchTime += fetchTime;
					// The statistic is a struct: the updated copy goes back into the list.
					mMonitorData[0] = monitorData;
				} else {
					mMonitorData.Insert(0, new CacheMonitorStatistic(now, hits,  misses, fetchTime));
					// Once the list exceeds the limit, the oldest bucket is dropped.
					if (mMonitorData.Count > RETAINED_HISTORY_SIZE)
						mMonitorData.RemoveAt(mMonitorData.Count - 1);
				}
			}
		}

		public CacheMonitorStatistic[] RetrieveStatistics() {
			lock (mLockObject) {
				if(mMonitorData.Count <= 1)
					return new CacheMonitorStatistic[0];
				// Skips the newest bucket, which updates still reach, and the oldest one. With 10
				// buckets it returns indexes 1 to 8; with 2 it returns an empty array.
				return mMonitorData.GetRange(1, mMonitorData.Count - 2).ToArray();
			}
		}

		public CacheMonitorStatistic GetAggregatedLastNSeconds(long seconds) {
			DateTime now = DateTime.Now;
			// Truncated to the whole second, while bucket times keep their milliseconds. So at
			// 12:00:05.400, the window for i = 0 is (12:00:04, 12:00:05]: it holds the bucket from
			// 12:00:04.300 but not the one from 12:00:05.100.
			now = now.AddMilliseconds(-now.Millisecond);

			lock(mLockObject) {
				CacheMonitorStatistic result = new CacheMonitorStatistic(now, 0, 0, 0);

				// Each i adds every bucket in its one-second window, so seconds = 3 sums the
				// buckets in (now - 3 s, now].
				for(long i = 0; i < seconds; i++)
					foreach(CacheMonitorStatistic item in mMonitorData)
						if(item.Time <= now.AddSeconds(-i) && item.Time > now.AddSeconds(-(i + 1))) {
							result.Hits += item.Hits;
							result.Misses += item.Misses;
							result.FetchTime += item.FetchTime;
						}

				return result;
			}
		}

		public CacheMonitorStatistic[] GetLastNSeconds(long seconds) {
			DateTime now = DateTime.Now;
			now = now.AddMilliseconds(-now.Millisecond);

			lock(mLockObject) {
				CacheMonitorStatistic[] result = new CacheMonitorStatistic[seconds];

				for(long i = 0; i < seconds; i++) {
					bool found = false;
					foreach(CacheMonitorStatistic item in mMonitorData) {
						if(item.Time <= now.AddSeconds(-i) && item.Time > now.AddSeconds(-(i + 1))) {
							result[i] = item;
							found = true;
							break;
						}
					}
					// A second with no bucket gets a zero entry, so the array always has one
					// element per second, newest first.
					if(!found)
						result[i] = new CacheMonitorStatistic(now.AddSeconds(-i), 0, 0, 0);
				}
				return result;
			}
		}
	}
}
