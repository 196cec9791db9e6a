using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using PelroBex.Data;
using PelroBex.Data.Query;
using PelroBex.Data.Search;
using PelroBex.Licensing;
using PelroBex.Util;
using PelroBex.Util.Cache;
using PelroBex.Util.Settings;
using PelroBex.Util.Templating.Virtualisation;

namespace PelroBex.Util.Remote
{
	/// <summary>
	///  Implements the behaviour of a Tornenia instance that can be called remotely.
	/// </summary>
	public class TorneniaInstanceImpl : TorneniaInstance
	{
		/// <summary>
		///  Default constructor.
		/// </summary>
		public TorneniaInstanceImpl()
		{
		}

		/// <summary>
		///  Returns a snapshot of the fragment of application state.
		/// </summary>
		public ParameterSnapshot GetParameterSnapshot()
		{
			// Starts true and is cleared only if reading the configured template file throws, so
			// the snapshot reports whether the template can actually be read.
			bool exceptionReportingTemplateAccessible = true;
			try
			{
				// The file content is discarded; the read only probes accessibility. The path is
				// the application base directory with the configured template path appended
				// directly, with no separator added.
				File.ReadAllText(AppDomain.CurrentDomain.BaseDirectory + AppSettingsHelper.GetAppSettings("tornenia/exceptions", "emailTemplate"),
				                 Encoding.ASCII);
			}
			catch (Exception)
			{
				exceptionReportingTemplateAccessible = false;
			}

			// The first argument is passed as null. The two bool.Parse calls throw if the
			// "enabled" or "handleLocalAndDebugged" settings are missing or not "True"/"False", so
			// the whole snapshot fails rather than defaulting.
			return new ParameterSnapshot(null, MachineIdentifiers.GetIpAddresses(), Environment.MachineName,
			                             ConnectionPrivileges.Administrative,
			                             LicenseHelper.Instance().GenerateDeploymentId(),
			                             AppDomain.CurrentDomain.BaseDirectory, typeof (StringHelper).Assembly.GetName().Version.ToString(),
			                             new FileInfo(typeof (StringHelper).Assembly.Location).LastWriteTime.ToString(),
			                             typeof (StringHelper).Assembly.Location,
			                             new ExceptionReportingConfiguration(AppSettingsHelper.GetAppSettings("tornenia/exceptions", "smtpHost"),
			                                                                 AppSettingsHelper.GetAppSettings("tornenia/exceptions", "emailTo"),
			                                                                 AppSettingsHelper.GetAppSettings("tornenia/exceptions", "emailFrom"),
			                                                                 AppDomain.CurrentDomain.BaseDirectory +
			                                                                 AppSettingsHelper.GetAppSettings("tornenia/exceptions", "emailTemplate"),
			                                                                 exceptionReportingTemplateAccessible,
			                                                                 bool.Parse(AppSettingsHelper.GetAppSettings("tornenia/exceptions", "enabled")),
			                                                                 bool.Parse(AppSettingsHelper.GetAppSettings("tornenia/exceptions", "handleLocalAndDebugged")),
			                                                                 ExceptionStack.Instance().Ceiling));
		}

		/// <summary>
		///  Returns a snapshot of application health and performance.
		/// </summary>
		public HealthSnapshot GetHealthSnapshot()
		{
			// The load average is always reported as zeros; only the choking flag and the
			// exception stack count come from live state.
			return new HealthSnapshot(ExceptionHelper.Choking, new LoadAverage(0, 0, 0), ExceptionStack.Instance().Count);
		}

		/// <summary>
		///  Unloads objects from the identified broker's cache (regardless of whether
		///  they have timed out).  If required, related relationship sets are unloaded
		///  as well.
		/// </summary>
		public void Unload(string broker, long[] ids, bool unloadReferringRelationships)
		{
			RelationshipCachingBroker item = null;
			// Brokers are matched by the key "type name:broker name", e.g.
			// "Some.Namespace.Broker:orders". Only relationship caching brokers are looked at, so a
			// plain CachingBroker in the list is passed over.
			foreach(RelationshipCachingBroker cachingBroker in Cache.Cache.Instances().OfType<RelationshipCachingBroker>())
			{
				if (cachingBroker.GetType() + ":" + cachingBroker.Name == broker)
				{
					item = cachingBroker;
					break;
				}
			}

			// An unknown broker key is ignored silently.
			if (item == null) return;

			Cache.Cache.Instance(item).Unload(ids);
			// Object entries are unloaded before the relationship sets that refer to them.
			if (unloadReferringRelationships)
			{
				RelationshipCache.Instance(item).UnloadReferences(ids);
			}
		}
		
		/// <summary>
		///  Unloads all objects from each of the identified brokers caches (regardless
		///  of whether they have timed out).
		/// </summary>
		public void UnloadAll(string[] brokers)
		{
			CachingBroker item;
			foreach(string broker in brokers)
			{
				item = null;
				// This inner loop accepts any CachingBroker, so plain brokers can be cleared here,
				// unlike the relationship variants.
				foreach(CachingBroker cachingBroker in Cache.Cache.Instances())
				{
					if (cachingBroker.GetType() + ":" + cachingBroker.Name == broker)
					{
						item = cachingBroker;
						break;
					}
				}

				// An unknown broker key is skipped; the brokers after it are still cleared.
				if (item == null)
				{
					continue;
				}

				Cache.Cache.Instance(item).UnloadAll();
			}
		}

		/// <summary>
		///  Unloads a relationship set from an identified brokers relationship cache.
		/// </summary>
		public void UnloadRelationship(string broker, SearchCriteria criteria)
		{
			RelationshipCachingBroker item = null;
			// Same "type:name" matching over the relationship caching brokers as in Unload.
			foreach(RelationshipCachingBroker cachingBroker in Cache.Cache.Instances().OfType<RelationshipCachingBroker>())
			{
				if (cachingBroker.GetType() + ":" + cachingBroker.Name == broker)
				{
					item = cachingBroker;
					break;
				}
			}

			if (item == null) return;

			RelationshipCache.Instance(item).Unload(criteria);
		}
		
		/// <summary>
		///  Unloads all relationship sets from the identified brokers relationship caches.
		/// </summary>
		public void UnloadAllRelationships(string[] brokers)
		{
			RelationshipCachingBroker item;
			foreach(string broker in brokers)
			{
				item = null;
				foreach(RelationshipCachingBroker cachingBroker in Cache.Cache.Instances().OfType<RelationshipCachingBroker>())
				{
					if (cachingBroker.GetType() + ":" + cachingBroker.Name == broker)
					{
						item = cachingBroker;
						break;
					}
				}

				// An unknown key is skipped; the remaining brokers are still processed.
				if (item == null)
				{
					continue;
				}
				
				RelationshipCache.Instance(item).UnloadAll();
			}
		}
		
		/// <summary>
		///  Returns raw monitor statistics for the available caching structures.
		/// </summary>
		public CacheSnapshot[] GetRawMonitorData(int seconds)
		{
			List<CacheSnapshot> frames = new List<CacheSnapshot>();
			Cache.Cache item;
			RelationshipCache relationshipCacheItem;
			
			// Each broker yields one Cache frame, followed by a RelationshipCache frame only when
			// the broker is also a RelationshipCachingBroker.
			foreach(CachingBroker cachingBroker in Cache.Cache.Instances())
			{
				item = Cache.Cache.Instance(cachingBroker);

				relationshipCacheItem = null;
				if (cachingBroker is RelationshipCachingBroker)
				{
					relationshipCacheItem = RelationshipCache.Instance((RelationshipCachingBroker)cachingBroker);
				}
				
				// Each frame carries a single statistic aggregated over the last "seconds"
				// seconds, wrapped in a one-element array.
				CacheMonitorStatistic[] rawMonitorData = new CacheMonitorStatistic[]{item.GetAggregatedLastNSeconds(seconds)};
				
				frames.Add(new CacheSnapshot(cachingBroker.GetType() + "", cachingBroker.Name, CacheType.Cache, item.Ceiling, item.Size, item.Ttl,
				                             rawMonitorData));

				if (relationshipCacheItem != null)
				{
					rawMonitorData = new CacheMonitorStatistic[]{relationshipCacheItem.GetAggregatedLastNSeconds(seconds)};
					
					frames.Add(new CacheSnapshot(cachingBroker.GetType() + "", cachingBroker.Name, CacheType.RelationshipCache, relationshipCacheItem.Ceiling,
					                             relationshipCacheItem.Size, relationshipCacheItem.Ttl, rawMonitorData));
				}
			}
			
			return frames.ToArray();
		}

		/// <summary>
		///  Returns collected query statistics.
		/// </summary>
		public QueryStat[] GetQueryStatistics()
		{
			return QueryAnalyser.Instance().GetStats();
		}
	}

	/// <summary>
	///  Describes the exception reporting configuration of an instance.
	/// </summary>
	[Serializable]
	public struct ExceptionReportingConfiguration
	{
		public string ExceptionReportingSmtpHost;
		public string ExceptionReportingEmailTo;
		public string ExceptionReportingEmailFrom;
		public string ExceptionReportingTemplateUri;
		public bool ExceptionReportingTemplateAccessible;
		public bool ExceptionReportingEnabled;
		public bool ExceptionReportingEnabledForLocal;
		public int ExceptionChokeCeiling;

		/// <summary>
		///  Constructs an instance from the individual configuration values.
		/// </summary>
		public ExceptionReportingConfiguration(string smtpHost, string emailTo, string emailFrom, string templateUri, bool templateAccessible,
		                                       bool enabled, bool enabledForLocal, int chokeCeiling)
		{
			ExceptionReportingSmtpHost = smtpHost;
			ExceptionReportingEmailTo = emailTo;
			ExceptionReportingEmailFrom = emailFrom;
			ExceptionReportingTemplateUri = templateUri;
			ExceptionReportingTemplateAccessible = templateAccessible;
			ExceptionReportingEnabled = enabled;
			ExceptionReportingEnabledForLocal = enabledForLocal;
			ExceptionChokeCeiling = chokeCeiling;
		}
	}
}
