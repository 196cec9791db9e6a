/*
 * Method names for remote calls, grouped as cache unloading, performance data, and configuration
 * or diagnostics snapshots.
 */
namespace PelroBex.Util.Remote
{
	public static class MethodSignatures
	{
		/// <summary>
		/// These are plain strings, so sender and receiver must use identical text.
		/// </summary>
		public const string RLIM_UNLOAD = "tornenia-cache-unload";
		public const string RLIM_UNLOAD_ALL = "tornenia-cache-unload-all";
		public const string RLIM_UNLOAD_RELATIONSHIP = "tornenia-cache-unload-relationship";
		public const string RLIM_UNLOAD_ALL_RELATIONSHIPS = "tornenia-cache-unload-all-relationships";

		public const string RLIM_GET_RAW_MONITOR_DATA = "tornenia-performance-getRawMonitorData";
		public const string RLIM_GET_QUERY_STATISTICS = "tornenia-performance-getQueryStatistics";

		public const string RLIM_GET_PARAMETER_SNAPSHOT = "tornenia-configuration-getParameterSnapshot";
		public const string RLIM_GET_HEALTH_SNAPSHOT = "tornenia-diagnostics-getHealthSnapshot";
	}
}
