/*
 * Remote operations: read parameter and health snapshots, unload cached items or relationships by
 * broker name, and fetch cache monitor data and query statistics.
 */
using PelroBex.Util.Cache;
using PelroBex.Data.Query;
using PelroBex.Util.Performance;
using PelroBex.Data.Search;

namespace PelroBex.Util.Remote
{
	public interface TorneniaInstance
	{
		ParameterSnapshot GetParameterSnapshot();

		HealthSnapshot GetHealthSnapshot();

		void Unload(string broker, long[] ids, bool unloadReferringRelationships);
		void UnloadAll(string[] brokers);
		void UnloadRelationship(string broker, SearchCriteria critera);
		void UnloadAllRelationships(string[] brokers);

		CacheSnapshot[] GetRawMonitorData(int seconds);

		QueryStat[] GetQueryStatistics();
	}
}
