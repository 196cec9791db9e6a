/*
 * Defines a test relationship broker that never uses a cache: Gets, GetRelationship and the
 * uncached calls all go straight to its own FactoryImpl. Each overload that takes a connection
 * drops it and calls the matching overload without one. The configuration is read once, under
 * mLock, and kept in mConfiguration. The members are declared with new, so calls made through a
 * RelationshipCachingBroker reference reach the base members instead.
 */
using PelroBex.Data;
using PelroBex.Util.Settings;

namespace PelroBex.Util.Cache.Test {
    public class OtherRelationshipCachingBrokerImpl : RelationshipCachingBroker {
        /// <summary>
        /// Because this uses new rather than override, only callers that hold this exact type see
        /// "Default".
        /// </summary>
        public new string Name {
            get { return "Default"; }
        }

        public OtherRelationshipCachingBrokerImpl() : base() {
        }

        /// <summary>
        /// This is the instance returned by Instance(), but the public constructor still allows
        /// other instances to be made.
        /// </summary>
        protected static readonly OtherRelationshipCachingBrokerImpl mInstance =
            new OtherRelationshipCachingBrokerImpl();

        public new BrokerConfiguration BrokerConfiguration {
            [System.Diagnostics.DebuggerStepThrough()]
            get {
                lock (mLock)
                {
                    // The lock makes concurrent first callers read the "tornenia/brokers" section
                    // only once. GetType().Name looks the configuration up under the runtime
                    // type's name, so a subclass gets its own entry.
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

        public static OtherRelationshipCachingBrokerImpl Instance() {
            return mInstance;
        }

        /// <summary>
        /// Unlike a caching broker, Gets here fetches from the factory on every call, exactly as
        /// GetsUncached does.
        /// </summary>
        public new Cacheable[] Gets(long[] ids) {
            return mFactory.GetsUncached(ids);
        }

        public new Cacheable[] GetsUncached(long[] ids) {
            return mFactory.GetsUncached(ids);
        }

        public new Relationship GetRelationship(Data.Search.SearchCriteria criteria) {
            return mFactory.GetUncachedRelationship(criteria);
        }

        public new Relationship GetUncachedRelationship
            (Data.Search.SearchCriteria criteria) {
            return mFactory.GetUncachedRelationship(criteria);
        }

        public new long GetUncachedRelationshipCount
            (Data.Search.SearchCriteria criteria) {
            return mFactory.GetUncachedRelationshipCount(criteria);
        }

        /// <summary>
        /// Declaring this virtual new lets a subclass override the hiding member without touching
        /// the base one.
        /// </summary>
        public virtual new Cacheable[] GetsUncached
            (Data.AbstractedDatasourceConnection connection, long[] ids) {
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

        /// <summary>
        /// These fields hide the base class's fields of the same names, so the members here use
        /// their own FactoryImpl, lock and configuration.
        /// </summary>
        protected new Factory mFactory = new
            FactoryImpl();
        protected object mLock = new object();
        protected new BrokerConfiguration mConfiguration = null;
    }
}
