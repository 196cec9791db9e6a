/*
 * Serializable point-in-time record of one cache broker's identity, limits, size, lifetime setting
 * and statistics; it is the form in which GetRawMonitorData deserialises a remote instance's
 * monitor data.
 */
using System;

namespace PelroBex.Util.Cache {
	/**
	 * A point-in-time cache monitor snapshot.
	 * Safe for serialisation across all application domains.
	 */
	[Serializable()]
	public struct CacheSnapshot {
		public string BrokerType;
		public string BrokerName;
		public CacheType CacheType;
		public long Ceiling;
		public long Size;
		public long Ttl;
		public CacheMonitorStatistic[] Statistics;

		public CacheSnapshot(string brokerType, string brokerName, CacheType cacheType, long ceiling, long size,
			  long ttl, CacheMonitorStatistic[] statistics) {
			this.BrokerType=brokerType;
			this.BrokerName=brokerName;
			CacheType=cacheType;
			this.Ceiling=ceiling;
			this.Size=size;
			this.Ttl=ttl;
			// The statistics array is stored by reference, not copied.
			this.Statistics=statistics;
		}
	}
}
