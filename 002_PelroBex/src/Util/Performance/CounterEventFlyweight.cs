/*
 * Serializable record of one counter value with its host, class, context and creation time.
 */
using System;

namespace PelroBex.Util.Performance
{
	[Serializable]
	public struct CounterEventFlyweight
	{
		public string OriginatingHost;
		public string OriginatingClass;
		public string Context;
		public string Counter;
		public long Value;
		public DateTime Created;
	}
}
