 using System;
using System.Threading;
using System.Diagnostics;
using System.Collections.Generic;

using PelroBex.Data;
using PelroBex.Data.Search;

namespace PelroBex.Util.Cache {
        /// <summary>
        /// One cache per broker, bounded by the broker's configured ceiling and time to live. Keys
        /// are kept in insertion order so the oldest entry is evicted first.
        /// </summary>
        public class RelationshipCache : CacheMonitor {
                protected RelationshipCachingBroker mBroker;
		protected int mCeiling;
                protected int mTtl;

		protected static Dictionary<RelationshipCachingBroker,RelationshipCache> mInstances = new Dictionary<RelationshipCachingBroker,RelationshipCache>();

                /// Singleton accessor - there should be one cache per broker instance.
                public static RelationshipCache Instance (RelationshipCachingBroker broker) {
                        // The lock covers only the check and the insert. The recursive call after
                        // it then finds the entry and returns it, so the recursion is always one
                        // level deep.
                        lock (typeof(RelationshipCache)) {
                                if (mInstances.ContainsKey(broker))
                                        return (RelationshipCache) mInstances[broker];
                                mInstances[broker] = new RelationshipCache(broker);
                        }

                        return Instance(broker);
                }

		/// <summary>
		/// This returns the live key collection of the shared dictionary, not a copy, so callers
		/// see brokers added later.
		/// </summary>
		public static ICollection<RelationshipCachingBroker> Instances () { return mInstances.Keys; }
                /// <summary>
                /// This is an absolute expiry in DateTime ticks, not a duration. It throws
                /// KeyNotFoundException for criteria that are not cached.
                /// </summary>
                public long GetTtl (SearchCriteria criteria) { return mCacheTtl[criteria]; }

                // The cache itself.
                /// The cache of keys (used for ordering, because you can't sort a dictionary)
                protected IList<SearchCriteria> mCacheKeys = new List<SearchCriteria>();
                /// The static actual cache.
                protected Dictionary<SearchCriteria, Relationship> mCache = new Dictionary<SearchCriteria, Relationship>();
                /// The expiry time of each cache entry, in ticks.
                protected Dictionary<SearchCriteria, long> mCacheTtl = new Dictionary<SearchCriteria, long>();

                /// Constructor.
                protected RelationshipCache (RelationshipCachingBroker broker) {
                        mBroker = broker;

                        // The Ceiling setter runs here, so a configured ceiling below 1 makes
                        // construction throw.
                        Ceiling = broker.BrokerConfiguration.RelationshipCeiling;
                        Ttl = broker.BrokerConfiguration.RelationshipTtl;
                }

                /// Gets stuff from the cache. This will automatically add the object if it's not there in the first place.
                /** Why check the cache first, you might ask? Because of resource allocation. If it's in the cache then we're not opening up
                    a new datasource to access the details our database - what would be the point of a cache otherwise?
                    \param criteria The search that should be performed.
                */
                public Relationship GetRelationship (SearchCriteria criteria) {
                        return GetRelationship(null, criteria);
                }

                public Relationship GetRelationship (AbstractedDatasourceConnection connection, SearchCriteria criteria) {
			// Ticks divided by 10000 gives milliseconds, which is only used for the slow-call
			// report below.
			long time = DateTime.Now.Ticks / 10000;

			// Thread lock the cache
			Relationship ret;
			lock (mCache) {
				// Contains may unload an expired entry, so an expired hit is treated as a miss and
				// refetched.
				if (!Contains(criteria)) {
					Trace.WriteLine("Getsing uncached " + criteria + " for " + mBroker + " relationship cache.", "PelroBex.Util.Cache.RelationshipCache");
					try {
						ret = mBroker.GetUncachedRelationship(connection, criteria);
					} catch (ArgumentException e) {
						// Only ArgumentException and SoapException are wrapped. Other failures
						// propagate unchanged and nothing is cached.
						throw new FactoryActionFailureException("Failed to retrieve " + criteria + " criteria from " + mBroker + ". This is likely to be caused by an underlying Web Service providing mismatching data.", e);
					} catch (System.Web.Services.Protocols.SoapException e) {
						throw new FactoryActionFailureException("Failed to retrieve " + criteria + " criteria from " + mBroker + ". This is caused by an underlying Web Service failing.", e);
					}

					Load(criteria, ret);

					UpdateStatistics(0, 1);
				} else {
					Trace.WriteLine("Getting #" + criteria + " from " + mBroker + " relationship cache.", "PelroBex.Util.Cache.RelationshipCache");
					ret = mCache[criteria];
					// Fresh stays true only on the call that fetched the entry. Every cache hit
					// marks the shared object as not fresh.
					ret.Fresh = false;

					UpdateStatistics(1, 0);
				}
			}

			// The clue is fed outside the cache lock, so the other cache's work does not hold this
			// one locked.
			Cache cache = Cache.Instance(mBroker);
			cache.FeedRelationshipClue(ret);

                        long delta = (DateTime.Now.Ticks / 10000) - time;
                        // For example, a lookup that starts at 5000 ms and ends at 6200 ms gives a
                        // delta of 1200, so it is traced. Calls of 1000 ms or less are silent.
                        if (delta > 1000) // 1000ms threshold to selective report on
                                Trace.WriteLine(delta + "ms getsing #" + criteria + " from " + mBroker + " cache.", "PelroBex.Util.Cache.Cache");

			return ret;
                }

                /// Threads the get.
                public void GetRelationshipDetached (SearchCriteria criteria) {
                        // The result is discarded. The detached get only warms the cache on a new
                        // thread.
                        new Thread(new DetachedRelationshipGetter(this, criteria).GetRelationship).Start();
                }

                /// Loads an object into the cache.
                /** Automatically limited to ceiling, and enforces the time to live.
                    \param criteria The criteria affiliated with the relationship (the key).
		    \param relationship RelationshipCache entry.
                */
                public void Load (SearchCriteria criteria, Relationship relationship) {
			// Thread lock the cache
			lock (mCache) {
				// Ceiling unload until we're beneath the ceiling
				while (Size >= Ceiling && Size > 0) {
					// Eviction is by insertion order: mCacheKeys[0] is the oldest key loaded. With
					// a ceiling of 3 and 3 entries, loading a fourth removes the first key.
					Trace.WriteLine("Ceiling unloading " + criteria + " from " + mBroker + " relationship cache.", "PelroBex.Util.Cache.RelationshipCache");

					// Unload the first key
					Unload(mCacheKeys[0]);
				}

				Trace.WriteLine("Loading " + criteria + " to " + mBroker + " relationship cache.", "PelroBex.Util.Cache.RelationshipCache");

				// Load this into the cache; a key already listed is not listed twice
				if (!mCacheKeys.Contains(criteria)) mCacheKeys.Add(criteria);
				mCache[criteria] = relationship;
				// Ttl is in milliseconds and ticks are 100 ns, so Ttl 5000 adds 50,000,000 ticks.
				mCacheTtl[criteria] = DateTime.Now.Ticks + (Ttl * 10000L);
			}
                }

                /// Unload an object from the cache.
                /** \param criteria The criteria of the relationship to unload.
                 */
                public void Unload (SearchCriteria criteria) {
                        Trace.WriteLine("Unloading " + criteria + " from " + mBroker + " relationship cache.", "PelroBex.Util.Cache.RelationshipCache");

			// Thread lock the cache
			lock (mCache) {
				// Unload is called from inside locked regions, which is fine because Monitor locks
				// are re-entrant on the same thread.
				mCacheKeys.Remove(criteria);
				mCache.Remove(criteria);
				mCacheTtl.Remove(criteria);
			}
                }

                /// Removes any cache entries that involve this cacheable.
                public void UnloadReferences (Cacheable cacheable) {
                        UnloadReferences(new long[] {cacheable.Id});
                }
                /// Removes any cache entries that contain any of the following ids in their relationships.
                public void UnloadReferences (long[] ids) {
                        // This removes every entry whose Relations array holds any of the ids. The
                        // candidates are collected first because removing while enumerating
                        // mCache.Keys would throw.
                        Trace.WriteLine("Unloading references to #" + StringHelper.ToString(ids) + " from " + mBroker + " relationship cache.", "PelroBex.Util.Cache.RelationshipCache");

                        // Relationship caches are keyed by criteria, so we need to replace unloading all caches with unloading
                        // the ones that need to be.

                        // Convenient list for building up the to-be-unloaded list
                        List<SearchCriteria> unload = new List<SearchCriteria>();

			// Thread lock the cache
			lock (mCache) {
				// Find all the cache criteria that refers to our cacheable
				foreach (long id in ids)
					foreach (SearchCriteria criteria in mCache.Keys)
						if (Array.IndexOf<long>(mCache[criteria].Relations, id) > -1 && !unload.Contains(criteria))
							unload.Add(criteria);

				// Unload everything in the unload list
				foreach (SearchCriteria criteria in unload)
					Unload(criteria);
			}
                }

                /// Unloads everything from the cache.
                public void UnloadAll () {
                        Trace.WriteLine("Unloading all from #" + mBroker + " relationship cache.", "PelroBex.Util.Cache.RelationshipCache");

			// Thread lock the cache
			lock (mCache) {
				mCacheKeys.Clear();
				mCache.Clear();
				mCacheTtl.Clear();
			}
                }

                /// The size of the cache.
                public int Size { get { return mCacheKeys.Count; } }
                /// The maximum size of the cache.
                public int Ceiling {
			get { return mCeiling; }
			set {
				// A ceiling of zero is refused because the eviction loop in Load assumes room for
				// at least one entry.
				if (value < 1)
					throw new ArgumentOutOfRangeException("Can't lower cache ceiling below 1.");
				mCeiling = value;
			}
                }
                /// The time to live of everything in this objects cache in ms.
                public int Ttl {
                        get { return mTtl; }
                        // A Ttl of zero or less disables expiry in Contains, although Load still
                        // stores an expiry stamp.
                        set { mTtl = value; }
                }

                /// Diagnostic method to dump the contents of the cache direct from memory.
                public ICollection<Relationship> Dump () { return new List<Relationship>(mCache.Values); }

                /// Checks to see if a particular criteria is in this cache.
                public bool Contains (SearchCriteria criteria) {
                        Trace.WriteLine("Checking for " + criteria + " in " + mBroker + " relationship cache.", "PelroBex.Util.Cache.RelationshipCache");

                        // This reads the key list without taking the cache lock. Callers in this
                        // class hold it, but public callers do not.
                        bool contains = mCacheKeys.Contains(criteria);

                        // The expiry check compares an absolute stamp in ticks against now. It
                        // only runs when Ttl is positive.
                        if (contains && Ttl > 0 && mCacheTtl[criteria] < DateTime.Now.Ticks) {
                                // Kill any expired data
                                Trace.WriteLine("Ttl expiring " + criteria + " from " + mBroker + " relationship cache, " + ((DateTime.Now.Ticks - mCacheTtl[criteria]) / 10000) + "ms too old.", "PelroBex.Util.Cache.RelationshipCache");
                                Unload(criteria);
                                contains = false;
                        }

                        return contains;
                }
        }
}
