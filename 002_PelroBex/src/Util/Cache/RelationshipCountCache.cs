using System;
using System.Collections.Generic;
using System.Collections;
using System.Threading;
using System.Diagnostics;
using System.Web.Services;
using System.Web.Services.Protocols;
using PelroBex.Data;
using PelroBex.Data.Search;

namespace PelroBex.Util.Cache
{
    /// <summary>
    /// Singleton cache for relationship counts. The lifetime of this cache should exceed that of all Factories
    /// that use it, which in the default case means the Singleton's is process lifetime
    /// </summary>
    public class RelationshipCountCache
        : CacheMonitor
    {

        /// <summary>
        /// Singleton instance
        /// </summary>
        protected static Dictionary<RelationshipCachingBroker, RelationshipCountCache> mInstances = new Dictionary<RelationshipCachingBroker, RelationshipCountCache>();

        /// <summary>
        /// Broker
        /// </summary>
        protected RelationshipCachingBroker mBroker;

        /// <summary>
        /// Ceiling for this cache
        /// </summary>
        protected int mCeiling;

        /// <summary>
        /// Time-To-Live for entries in this cache
        /// </summary>
        protected int mTtl;

        /// <summary>
        /// Static singleton accessor
        /// </summary>
        /// <param name="broker">Relationship caching broker to instance for</param>
        public static RelationshipCountCache Instance( RelationshipCachingBroker broker )
        {
            // The type object is the lock, so creation is serialised across all brokers. After an
            // instance is created, the recursive call below finds it and returns it, which makes
            // that recursion at most one level deep.
            lock ( typeof( RelationshipCountCache ) )
            {

                // Instance ourselves if we haven't already got
                if ( mInstances.ContainsKey( broker ) )
                    return mInstances[broker];
                else
                    mInstances[broker] = new RelationshipCountCache( broker );

            }

            // Pass off...
            return Instance( broker );
        }

        /// <summary>
        /// Instance keyset iterator
        /// </summary>
        public static ICollection<RelationshipCachingBroker> Instances()
        {
            // This is the live key collection, returned without a copy and without the lock, so
            // enumerating it while another thread creates an instance can throw.
            return mInstances.Keys;
        }

        /// <summary>
        /// Search criteria keyset, a recent as possible first, oldest last
        /// </summary>
        protected IList<SearchCriteria> mCacheKeys = new List<SearchCriteria>();

        /// <summary>
        /// Search criteria keyset is here
        /// </summary>
        protected Dictionary<SearchCriteria, long> mCache = new Dictionary<SearchCriteria, long>();

        /// <summary>
        /// Search criteria TTL's are here
        /// </summary>
        protected Dictionary<SearchCriteria, long> mCacheTtl = new Dictionary<SearchCriteria, long>();

        /// <summary>
        /// No external instancing
        /// </summary>
        /// <param name="broker">Broker to instance for</param>
        protected RelationshipCountCache( RelationshipCachingBroker broker )
        {

            // Store and instance
            mBroker = broker;
            // The Ceiling setter throws if the configured value is below 1, so a bad configuration
            // fails construction.
            Ceiling = broker.BrokerConfiguration.RelationshipCountCeiling;
            Ttl = broker.BrokerConfiguration.RelationshipCountTtl;
        }

        /// <summary>
        /// Retrieve relationship count from cache
        /// </summary>
        /// <param name="criteria">To find relationship count for</param>
        /// <returns>Relationship count count</returns>
        public long GetRelationshipCount( SearchCriteria criteria )
        {
            return GetRelationshipCount( null, criteria );
        }

        /// <summary>
        /// Retrieve relationship count from cache
        /// </summary>
        /// <param name="connection">To use to retrieve</param>
        /// <param name="criteria">To find relationship count for</param>
        /// <returns>Relationship count count</returns>
        public long GetRelationshipCount( AbstractedDatasourceConnection connection, SearchCriteria criteria )
        {
            // Load, Unload and Contains are called while this lock is held; because Monitor locks
            // are reentrant, they can take the same lock again without deadlocking.
            lock ( mCache )
            {

                // If we don't contain it, retrieve
                if ( !Contains( criteria ) )
                {

                    // Debug
                    Trace.WriteLine( "Getsing uncached " + criteria + " for " + mBroker + " relationship count cache.", "PelroBex.Util.Cache.RelationshipCountCache" );

                    // Load
                    try
                    {
                        // The broker must also be a Factory, or this cast throws
                        // InvalidCastException. The connection may be null when this is reached
                        // through the single-argument overload.
                        Load( criteria, ( (Factory)mBroker ).GetUncachedRelationshipCount( connection, criteria ) );
                    }
                    catch ( ArgumentException xx )
                    {
                        // ArgumentException is wrapped so callers see a factory failure; other
                        // exception types pass through unwrapped.
                        throw new FactoryActionFailureException( "Failed to retrieve " + criteria + " criteria from " + mBroker + ". This is likely to be caused by an underlying Web Service providing mismatching data.", xx );
                    }
                    catch ( SoapException sx )
                    {
                        throw new FactoryActionFailureException( "Failed to retrieve " + criteria + " criteria from " + mBroker + ". This is caused by an underlying Web Service failing.", sx );
                    }

                    // Update Stats
                    UpdateStatistics( 0, 1 );
                }
                else
                {

                    // Debug
                    Trace.WriteLine( "Getting #" + criteria + " from " + mBroker + " relationship count cache.", "PelroBex.Util.Cache.RelationshipCountCache" );

                    // Update Stats
                    UpdateStatistics( 1, 0 );
                }

                // Return
                return mCache[criteria];
            }
        }

        /// <summary>
        /// Perform a cache preload of a relationship count.
        /// </summary>
        /// <param name="criteria">Criteria the relationship count was retrieved with</param>
        public void GetRelationshipCountDetached( SearchCriteria criteria )
        {
            // Each call starts a new thread and nothing waits for it; the result only lands in the
            // cache.
            new Thread( new DetachedRelationshipCountGetter( this, criteria ).GetRelationshipCount ).Start();
        }

        /// <summary>
        /// Load a relationship coutn into the relationship count cache.
        /// </summary>
        /// <param name="criteria">Criteria the relationship count was retrieved with</param>
        /// <param name="count">Relationship count count</param>
        public void Load( SearchCriteria criteria, long count )
        {
            lock ( mCache )
            {

                // Are we full? Unload until we're beneath the ceiling
                while ( Size >= Ceiling &&
                     Size > 0 )
                {

                    // Debug
                    Trace.WriteLine( "Ceiling unloading " + criteria + " from " + mBroker + " relationship count cache.", "PelroBex.Util.Cache.RelationshipCountCache" );

                    // Ceiling unload
                    Unload( mCacheKeys[0] );
                }

                // Add if we arn't full
                if ( Size < Ceiling )
                {

                    // Debug
                    Trace.WriteLine( "Loading " + criteria + " to " + mBroker + " relationship count cache.", "PelroBex.Util.Cache.RelationshipCountCache" );

                    // A criteria already present is not listed twice.
                    if ( !mCacheKeys.Contains( criteria ) ) mCacheKeys.Add( criteria );
                    mCache[criteria] = count;
                    // Ttl is in milliseconds and a tick is 100 ns, so the factor is 10000. For
                    // example, a Ttl of 5000 gives an expiry 50,000,000 ticks from now. The Ttl *
                    // 10000L product is computed in long, so it does not overflow int.
                    mCacheTtl[criteria] = DateTime.Now.Ticks + ( Ttl * 10000L );
                }
            }
        }

        /// <summary>
        /// Unload a relationship count from the cache
        /// </summary>
        /// <param name="criteria">Criteria the relationship count was retrieved with</param>
        public void Unload( SearchCriteria criteria )
        {

            // Debug
            Trace.WriteLine( "Unloading " + criteria + " from " + mBroker + " relationship count cache.", "PelroBex.Util.Cache.RelationshipCountCache" );

            lock ( mCache )
            {

                // Remove from all collections
                mCacheKeys.Remove( criteria );
                mCache.Remove( criteria );
                mCacheTtl.Remove( criteria );
            }
        }
        /// <summary>
        /// Unload all relationship counts from the cache
        /// </summary>
        public void UnloadAll()
        {

            // Debug
            Trace.WriteLine( "Unloading all from #" + mBroker + " relationship cache.", "PelroBex.Util.Cache.RelationshipCountCache" );

            lock ( mCache )
            {

                // Empty all collections
                mCacheKeys.Clear();
                mCache.Clear();
                mCacheTtl.Clear();
            }
        }

        /// <summary>
        /// Size property
        /// </summary>
        public int Size
        {
            get
            {
                // Size counts the key list, which holds each loaded criteria once.
                return mCacheKeys.Count;
            }
        }

        /// <summary>
        /// Ceiling property
        /// </summary>
        public int Ceiling
        {
            get
            {
                return mCeiling;
            }
            set
            {
                // A ceiling of at least 1 guarantees that Load can always make room by evicting.
                if ( value < 1 )
                    throw new ArgumentOutOfRangeException( "Can't lower cache ceiling below 1." );

                mCeiling = value;
            }
        }

        /// <summary>
        /// Time-To-Live property, 0 for no expire
        /// </summary>
        public int Ttl
        {
            get
            {
                return mTtl;
            }
            set
            {
                // Any value of 0 or below disables expiry, because Contains only checks expiry
                // when Ttl > 0.
                mTtl = value;
            }
        }

        /// <summary>
        /// Check for containment
        /// </summary>
        /// <param name="criteria">Criteria the relationship count may have been retrieved with</param>
        public bool Contains( SearchCriteria criteria )
        {

            // Debug
            Trace.WriteLine( "Checking for " + criteria + " in " + mBroker + " relationship count cache.", "PelroBex.Util.Cache.RelationshipCountCache" );

            // Unload, if we've been idle too long
            if ( mCacheKeys.Contains( criteria ) &&
                 Ttl > 0 &&
                 mCacheTtl[criteria] < DateTime.Now.Ticks )
            {

                // Debug
                Trace.WriteLine( "Ttl expiring " + criteria + " from " + mBroker + " relationship count cache, " + ( ( DateTime.Now.Ticks - mCacheTtl[criteria] ) / 10000 ) + "ms too old.", "PelroBex.Util.Cache.RelationshipCountCache" );

                // Expire it
                Unload( criteria );
            }

            // Contains takes no lock of its own; it is consistent only when called under the
            // mCache lock, as GetRelationshipCount does. Checking for an expired entry also
            // removes it.
            return mCacheKeys.Contains( criteria );
        }

    }

}
