/*
 * Defines a test relationship broker whose lookups go through the shared caches. Gets reads from
 * Cache, GetRelationship from RelationshipCache, and GetUncachedRelationshipCount from
 * RelationshipCountCache, with this broker passed to each. GetsUncached and
 * GetUncachedRelationship go straight to its own FactoryImpl. The configuration is loaded lazily
 * under mLock from the "Default" entry for the runtime type name. The members use new, so they
 * apply only to calls made through this type.
 */
using System;
using PelroBex.Data;
using PelroBex.Util.Settings;

namespace PelroBex.Util.Cache.Test {
    public class RelationshipCachingBrokerImpl : RelationshipCachingBroker {
        public new string Name {
            get { return "Default"; }
        }

        public static RelationshipCachingBrokerImpl Instance() {
            return mInstance;
        }

        public RelationshipCachingBrokerImpl() : base() {
        }

        protected static readonly RelationshipCachingBrokerImpl mInstance =
            new RelationshipCachingBrokerImpl();

        public new BrokerConfiguration BrokerConfiguration {
            [System.Diagnostics.DebuggerStepThrough()]
            get {
                lock (mLock)
                {
                    // Only the first call reads the section; every later call returns the stored
                    // value.
                    if (mConfiguration == null) {
                        mConfiguration = ((BrokersConfiguration) AppSettingsHelper.GetSection(
                            "tornenia/brokers")).GetBrokerConfiguration("Default", GetType().Name);
                    }
                    return mConfiguration;
                }
            }
        }

        public new FactoryConfiguration FactoryConfiguration {
            [System.Diagnostics.DebuggerStepThrough()]
            get {
                return BrokerConfiguration.Factory;
            }
        }

        /// <summary>
        /// These hide the base class's fields of the same names, so the base class never sees this
        /// factory or configuration.
        /// </summary>
        protected new Factory mFactory = new FactoryImpl();
        protected object mLock = new object();
        protected new BrokerConfiguration mConfiguration = null;

        public new CacheableImpl[] Gets(long[] ids) {
            CacheableImpl[] ret = new CacheableImpl[ids.Length];

            // Array.Copy casts each element to CacheableImpl and throws InvalidCastException for
            // any other type. The cache result must also hold at least ids.Length entries; for 3
            // IDs, entries 0 to 2 are copied.
            Array.Copy(Cache.Instance(this).Gets(ids), ret, ids.Length);

            return ret;
        }

        public new Relationship GetRelationship(Data.Search.SearchCriteria criteria) {
            return RelationshipCache.Instance(this).GetRelationship(criteria);
        }

        public new Cacheable[] GetsUncached(long[] ids) {
            return mFactory.GetsUncached(ids);
        }

        public new Relationship GetUncachedRelationship(Data.Search.SearchCriteria criteria) {
            return mFactory.GetUncachedRelationship(criteria);
        }

        public new long GetUncachedRelationshipCount
            (Data.Search.SearchCriteria criteria) {
            // Even though the name says uncached, the count here is served through
            // RelationshipCountCache rather than the factory.
            return RelationshipCountCache.Instance(this)
                .GetRelationshipCount(criteria);
        }

        public virtual new Cacheable[] GetsUncached
            (Data.AbstractedDatasourceConnection connection, long[] ids) {
            // The connection is ignored, and the call reaches FactoryImpl through the overload
            // that takes only the IDs.
            return GetsUncached(ids);
        }

        public new Relationship GetUncachedRelationship(Data.AbstractedDatasourceConnection
            connection, Data.Search.SearchCriteria criteria) {
            return GetUncachedRelationship(criteria);
        }

        public new long GetUncachedRelationshipCount(Data.AbstractedDatasourceConnection
            connection, Data.Search.SearchCriteria criteria) {
            return GetUncachedRelationshipCount(criteria);
        }

        public new Data.Search.SearchCriteria GetSearchCriteria() {
            return Data.Search.SearchCriteria.GetSearchCriteria(this);
        }
    }
}
