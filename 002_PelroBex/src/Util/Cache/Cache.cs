using System.Collections.Generic;
using PelroBex.Data;
using PelroBex.Util.Settings;

namespace PelroBex.Util.Cache {
    ///<summary>The Cache holds Cacheables in memory to save retrieving them anew.</summary>
    public class Cache : CacheMonitor {
        protected CachingBroker mBroker;
        protected CachingPolicy mPolicy;

        protected int mCeiling;
        protected int mTtl;

        protected static Dictionary<CachingBroker, Cache> mInstances = new Dictionary<CachingBroker, Cache>();

        ///<summary>Get Cache for a broker.</summary>
        ///<param name="broker">A CachingBroker object.</param>
        ///<returns>The cache for this broker, created on first use.</returns>
        public static Cache Instance(CachingBroker broker) {
            lock (typeof(Cache)) {
                if (mInstances.ContainsKey(broker)) return mInstances[broker];
                mInstances[broker] = new Cache(broker);
            }
            return Instance(broker);
        }
        ///<summary>Get Caches.</summary>
        ///<returns>A collection of the brokers which have Caches.</returns>
        public static ICollection<CachingBroker> Instances() {
            return mInstances.Keys;
        }

        ///<summary>Get the TTL for a cached item.</summary>
        ///<returns>The cached item's expiry time in ticks.</returns>
        public long GetTtl(Cacheable cacheable) { return mCacheTtl[cacheable.Id]; }

        protected List<long> mCacheKeys = new List<long>();
        protected Dictionary<long, Cacheable> mCache = new Dictionary<long, Cacheable>();
        protected Dictionary<long, long> mCacheTtl = new Dictionary<long, long>();

        protected Cache(CachingBroker broker) {
            mBroker = broker;
            Bootstrap.InitialiseServices();
            string policy = null;
            Ceiling = broker.BrokerConfiguration.Ceiling;
            Ttl = broker.BrokerConfiguration.Ttl;
            mPolicy = CachingPolicy.Instance(policy);
        }

        ///<summary>Get the cache's current policy.</summary>
        ///<returns>A CachingPolicy object.</returns>
        public CachingPolicy Policy {
            get { return mPolicy; }
        }

        ///<summary>Unload an object from the cache.</summary>
        ///<param name="cacheable">The object to unload.</param>
        public void Unload(Cacheable cacheable) {
#if TRACE
            System.Diagnostics.Trace.WriteLine("Unloading #" + cacheable + " from " + this.mBroker + " cache.", "PelroBex.Util.Cache.Cache");
#endif
            lock (mCache) {
                mCacheKeys.Remove(cacheable.Id);
                mCache.Remove(cacheable.Id);
                mCacheTtl.Remove(cacheable.Id);
            }
        }
        ///<summary>Unload multiple objects from the cache.</summary>
        ///<param name="cacheables">Objects to unload.</param>
        public void Unload(Cacheable[] cacheables) {
#if TRACE
            System.Diagnostics.Trace.WriteLine("Unloading #" + StringHelper.ToString(cacheables) + " from " + this.mBroker + " cache.", "PelroBex.Util.Cache.Cache");
#endif
            lock (mCache)
                foreach (Cacheable cacheable in cacheables) {
                    mCacheKeys.Remove(cacheable.Id);
                    mCache.Remove(cacheable.Id);
                    mCacheTtl.Remove(cacheable.Id);
                }
        }
        ///<summary>Unload multiple objects from the cache.</summary>
        ///<param name="ids">The IDs of the Cacheable objects to unload.</param>
        public void Unload(long[] ids) {
#if TRACE
            System.Diagnostics.Trace.WriteLine("Unloading #" + StringHelper.ToString(ids) + " from " + this.mBroker + " cache.", "PelroBex.Util.Cache.Cache");
#endif
            lock (mCache)
                foreach (long id in ids) {
                    mCacheKeys.Remove(id);
                    mCache.Remove(id);
                    mCacheTtl.Remove(id);
                }
        }
        ///<summary>Unload all objects from the cache.</summary>
        public void UnloadAll() {
#if TRACE
            System.Diagnostics.Trace.WriteLine("Unloading all from " + this.mBroker + " cache.", "PelroBex.Util.Cache.Cache");
#endif
            lock (mCache) {
                mCacheKeys.Clear();
                mCache.Clear();
                mCacheTtl.Clear();
            }
        }

        ///<summary>Get the cache's size.</summary>
        ///<returns>The number of objects the cache currently contains.</returns>
        public int Size {
            get { return mCacheKeys.Count; }
        }
        ///<summary>Get the cache's ceiling.</summary>
        ///<returns>The maximum number of objects that this cache can hold.</returns>
        public int Ceiling {
            get { return mCeiling; }
            set {
                if (value < 1) throw new System.ArgumentOutOfRangeException("Can't lower cache ceiling below 1");
                mCeiling = value;
            }
        }
        ///<summary>Get the cache's default TTL.</summary>
        ///<returns>The amount of time in ms this cache will keep some cached data if left untouched.</returns>
        public int Ttl {
            get { return mTtl; }
            set { mTtl = value; }
        }

        ///<summary>Get a dump of the cache's contents.</summary>
        ///<returns>A collection of all cached objects in this cache.</returns>
        public ICollection<Cacheable> Dump() {
            return new List<Cacheable>(mCache.Values);
        }
        ///<summary>Unload any cached items in this cache whose modification time differs from that in a Relationship.</summary>
        ///<param name="relationship">Relationship to match against.</param>
        public void FeedRelationshipClue(Relationship relationship) {
            lock (mCache) {
                long[] ids = relationship.Relations;
                List<long> drop = new List<long>();
                for (int i = 0; i < ids.Length; i++)
                    if (mCache.ContainsKey(ids[i]) && relationship.Modified[i].Ticks != mCache[ids[i]].Modified.Ticks)
                        drop.Add(ids[i]);
                if (drop.Count > 0) {
                    long[] vanishing = drop.ToArray();
#if TRACE
                    System.Diagnostics.Trace.WriteLine("Expiring #" + StringHelper.ToString(vanishing) + " from " + this.mBroker + " cache after relationship lookup.", "PelroBex.Util.Cache.RelationshipCache");
#endif
                    Unload(vanishing);
                }
            }
        }

        ///<summary>Tell whether a Cacheable is in cache.</summary>
        ///<param name="id">ID of Cacheable to search for.</param>
        ///<returns>Whether the Cacheable's in cache.</returns>
        public bool Contains(long id) { return Contains(id, true); }
        ///<summary>Tell whether a Cacheable is in cache.</summary>
        ///<param name="id">ID of Cacheable to search for.</param>
        ///<param name="autoUnloadOnTtl">Whether to unload from the cache should it be present, but TTL'd.</param>
        ///<returns>Whether the Cacheable's in cache unless TTL.</returns>
        public bool Contains(long id, bool autoUnloadOnTtl) {
            bool contains = false;
            long now = System.DateTime.Now.Ticks;
            lock (mCache) {
                if ((contains = mCacheKeys.Contains(id)) && Ttl > 0 && mCacheTtl[id] < now) {
                    if (autoUnloadOnTtl) {
#if TRACE
                        System.Diagnostics.Trace.WriteLine("Ttl expiring #" + id + " from " + this.mBroker + " cache, " + ((now - mCacheTtl[id]) / 10000) + "ms too old.", "PelroBex.Util.Cache.Cache");
#endif
                        Unload(new long[] { id });
                    }
                    return false;
                } else return contains;
            }
        }
        ///<summary>Load a Cacheable into the cache.</summary>
        ///<param name="cacheable">Cacheable to load.</param>
        ///<remarks>If the cache is full, it unloads its first element.</remarks>
        public void Load(Cacheable cacheable) {
            Load(new Cacheable[] { cacheable });
        }

        ///<summary>Load Cacheables into the cache.</summary>
        ///<param name="cacheables">Cacheables to load.</param>
        ///<remarks>If the cache is full, it unloads its first elements.</remarks>
        public void Load(Cacheable[] cacheables) {
            lock (mCache) {
                while (Size + cacheables.Length >= Ceiling && Size > 0) {
#if TRACE
                    System.Diagnostics.Trace.WriteLine("Ceiling unloading #" + mCacheKeys[0] + " from " + this.mBroker + " cache.", "PelroBex.Util.Cache.Cache");
#endif
                    Unload(new long[] { mCacheKeys[0] });
                }
                int i = 0;
#if TRACE
                System.Diagnostics.Trace.WriteLine("Loading #" + StringHelper.ToString(cacheables) + " to " + this.mBroker + " cache.", "PelroBex.Util.Cache.Cache");
#endif
                long ttl = System.DateTime.Now.Ticks + Ttl * 10000L;
                while (Size < Ceiling && i < cacheables.Length) {
                    if (!mCacheKeys.Contains(cacheables[i].Id)) mCacheKeys.Add(cacheables[i].Id);
                    mCache[cacheables[i].Id] = cacheables[i];
                    mCacheTtl[cacheables[i++].Id] = ttl;
                }
            }
        }

        ///<summary>Get an object from the cache by its ID.</summary>
        ///<param name="id">ID to get.</param>
        ///<returns>The current cached item of ID $id.</returns>
        public Cacheable Get(long id) {
            return Gets(null, new long[] { id })[0];
        }
        ///<summary>Get an object from the cache by its ID.</summary>
        ///<param name="connection">A database connection to extract the TTL from.</param>
        ///<param name="id">ID to get.</param>
        ///<returns>The current cached item of ID $id.</returns>
        public Cacheable Get(AbstractedDatasourceConnection connection, long id) {
            return Gets(connection, new long[] { id })[0];
        }
        ///<summary>Get many objects from the cache by their IDs.</summary>
        ///<param name="ids">IDs to get.</param>
        ///<returns>The current cached items of IDs $ids.</returns>
        public Cacheable[] Gets(long[] ids) {
            return Gets(null, ids);
        }
        ///<summary>Get many objects from the cache by their IDs.</summary>
        ///<param name="connection">A connection to extract the TTL from.</param>
        ///<param name="ids">IDs to get.</param>
        ///<returns>The current cached items of IDs $ids.</returns>
        public Cacheable[] Gets(AbstractedDatasourceConnection connection, long[] ids) {
            long preMs = System.DateTime.Now.Ticks / 10000;
            if (ids.Length == 0) return new Cacheable[0];
            Cacheable[] data = new Cacheable[ids.Length];

            IList<long> cacheableIds = new List<long>();
            int i = -1;
            lock (mCache) {
                foreach (long id in ids)
                    if (++i != i || !Contains(id, false)) cacheableIds.Add(id);
                    else data[i] = mCache[id];

                long[] cacheableIdsArray = new long[cacheableIds.Count];
                cacheableIds.CopyTo(cacheableIdsArray, 0);
                if (cacheableIdsArray.Length > 0) {
#if TRACE
                    System.Diagnostics.Trace.WriteLine("Getsing uncached #" + StringHelper.ToString(cacheableIdsArray) + " from " + this.mBroker + " cache.", "PelroBex.Util.Cache.Cache");
#endif
                    try {
                        Cacheable[] fetched = mBroker.GetsUncached(connection, cacheableIdsArray);
                        foreach (Cacheable datum in fetched)
                            data[System.Array.IndexOf(ids, datum.Id)] = datum;
                        Load(fetched);
                    } catch (System.ArgumentException e) {
                        throw new FactoryActionFailureException("Failed to retrieve #" + StringHelper.ToString(cacheableIdsArray) + " objects from " + mBroker + ". This is likely to be caused by an underlying Web Service providing mismatching data.", e);
                    } catch (System.Web.Services.Protocols.SoapException e) {
                        throw new FactoryActionFailureException("Failed to retrieve #" + StringHelper.ToString(cacheableIdsArray) + " objects from " + mBroker + ". This is caused by an underlying Web Service failing.", e);
                    }
                }
            }
            long postMs = System.DateTime.Now.Ticks / 10000;
            if (postMs - preMs > 1000) {
#if TRACE
                System.Diagnostics.Trace.WriteLine((postMs - preMs) + "ms getsing #" + StringHelper.ToString(ids) + " from " + this.mBroker + " cache.", "PelroBex.Util.Cache.Cache");
#endif
            }
            UpdateStatistics(ids.Length - cacheableIds.Count, cacheableIds.Count);
            return data;
        }

        ///<summary>Get objects into the cache by their IDs on a separate thread.</summary>
        ///<param name="ids">IDs to get.</param>
        public void GetsDetached(long[] ids) {
            (new System.Threading.Thread(new System.Threading.ThreadStart(new DetachedCacheGetser(this, ids).Gets))).Start();
        }
    }
}
