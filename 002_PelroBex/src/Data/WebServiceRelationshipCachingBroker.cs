using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Web.Services;
using PelroBex.Data.Search;
using PelroBex.Util.Cache;
using PelroBex.Util.Settings;

namespace PelroBex.Data {
    [ToolboxItem(false)]
    [WebService(Namespace = "http://schemas.example/tornenia/xmlns-2.4-schema")]
    public abstract class WebServiceRelationshipCachingBroker<T> : WebService, RelationshipCachingBroker {
        /// <summary>
        /// Static per closed type T, so every subclass built on the same T shares one name table,
        /// and a name always maps to whichever instance was stored first.
        /// </summary>
        protected static readonly Dictionary<string, WebServiceRelationshipCachingBroker<T>> mInstances = new Dictionary<string, WebServiceRelationshipCachingBroker<T>>();
        /// <summary>
        /// Per instance, guarding only the lazy configuration read below.
        /// </summary>
        protected object mLock = new object();

        ///<summary>Get the Broker's name.</summary>
        ///<returns>The Broker's name from the configuration XML.</returns>
        public string Name { get { return mName; } }
        /// <summary>
        /// Matches the key RegisterInstance uses, so a registered instance is the one Shared
        /// returns for an unnamed broker.
        /// </summary>
        protected string mName = "Default";

        ///<summary>Register a singleton instance to use in place of load-constructing a new one on this web service.</summary>
        /// <remarks>This is useful for startup configuration.</remarks>
        public static void RegisterInstance (WebServiceRelationshipCachingBroker<T> instance) {
            // Dictionary.Add throws if "Default" already exists, so registering must happen before
            // any Instance call for that name.
            lock (typeof (WebServiceRelationshipCachingBroker<T>))
                mInstances.Add("Default", instance);
        }

        ///<summary>Returns a singleton instance of this broker</summary>
        /// <param name="type">The class type of the instance you want.</param>
        /// <remarks>The instance will be constructed by calling it's first constructor with the parameters 
        /// name (this can be used to store multiple instances of the same broker - e.g., a production and a testing 
        /// instance).</remarks>
        public static WebServiceRelationshipCachingBroker<T> Instance(Type type, string name) {
            lock (typeof (WebServiceRelationshipCachingBroker<T>)) {
                if (mInstances.ContainsKey(name)) return mInstances[name];
                // The lock is held across construction. The type needs a public constructor taking
                // one string and must derive from this class, or the cast throws.
                mInstances.Add(name, (WebServiceRelationshipCachingBroker<T>) type.InvokeMember("", BindingFlags.CreateInstance|BindingFlags.Public|BindingFlags.Instance, null, null, new string[] { name }));
                return mInstances[name];
            }
        }

        ///<summary>The application's broker of this type and name (this one, or the one registered or made
        /// before it), whose caches every instance uses: ASP.NET constructs a new broker for each web method call.</summary>
        protected WebServiceRelationshipCachingBroker<T> Shared { get { return Instance(GetType(), mName); } }

        ///<summary>Connect to the Configuration instance to read the Broker instance's configuration data.</summary>
        protected BrokerConfiguration mConfiguration = null;
        /// <summary>
        /// Read once per instance and kept. Because each web method call gets a new broker, each
        /// call can read it again. A missing section throws rather than falling back to defaults.
        /// </summary>
        public BrokerConfiguration BrokerConfiguration {
            get {
                lock (mLock) {
                    if (mConfiguration == null) {
                        object config = AppSettingsHelper.GetSection ("tornenia/brokers");
                        if (config == null) throw new System.Configuration.ConfigurationErrorsException("Could not find tornenia/brokers configuration");
                        mConfiguration = ((BrokersConfiguration)config).GetBrokerConfiguration(mName, this.GetType().FullName);
                    }
                    return mConfiguration;
                }
            }
        }

        public FactoryConfiguration FactoryConfiguration {
            get { return BrokerConfiguration.Factory; }
        }

        ///<summary>Get an array of Items for an array of IDs.</summary>
        ///<param name="ids">The Items' IDs (where 0 = Unspawned.</param>
        [WebMethod]
        public T[] Gets(long[] ids) {
            // Null is rejected here, before the shared cache is reached.
            if (ids == null) throw new System.NullReferenceException("A null ID array was passed into Gets");
            T[] convertedCacheableList = new T[ids.Length];
            // The cache returns Cacheable[]. Array.Copy casts each element to T and throws if one
            // is not a T. An empty ids array gives an empty result.
            System.Array.Copy (Util.Cache.Cache.Instance (Shared).Gets (ids), convertedCacheableList, ids.Length);
            return convertedCacheableList;
        }

        public T[] Gets(AbstractedDatasourceConnection connection, long[] ids) {
            T[] convertedCacheableList = new T[ids.Length];
            System.Array.Copy (Util.Cache.Cache.Instance (Shared).Gets (connection, ids), convertedCacheableList, ids.Length);
            return convertedCacheableList;
        }

        ///<summary>Get an array of Items for a Relationship.</summary>
        ///<param name="relationship">The Relationship</param>
        public T[] Gets (Relationship relationship) {
            return Gets (relationship.Relations);
        }

        ///<summary>Get an array of Items for a SearchCriteria.</summary>
        ///<param name="criteria">The SearchCriteria which governs the search.</param>
        public T[] Gets (SearchCriteria criteria) {
            // Two cache lookups: the criteria resolve to IDs through the relationship cache, then
            // the items come from the item cache.
            return Gets (GetRelationship (criteria));
        }

        public T[] Gets(AbstractedDatasourceConnection connection, Relationship relationship) {
            return Gets (connection, relationship.Relations);
        }

        ///<summary>Get the Item for an ID.</summary>
        ///<param name="id">The Item's ID (where 0 = Unspawned).</param>
        [WebMethod]
        public T Get(long id) {
            // The cast goes through object because a Cacheable cannot be cast straight to an
            // unconstrained T.
            return (T) (object) Util.Cache.Cache.Instance(Shared).Get(id);
        }

        public T Get(AbstractedDatasourceConnection connection, long id) {
            return (T) (object) Util.Cache.Cache.Instance(Shared).Get(connection, id);
        }

        /// <summary>
        /// Skips the cache and builds a new factory on every call.
        /// </summary>
        public Cacheable[] GetsUncached(long[] ids) {
            return GetFactory().GetsUncached(ids);
        }
        public Cacheable[] GetsUncached(AbstractedDatasourceConnection connection, long[] ids) {
            return GetFactory().GetsUncached(connection, ids);
        }

        ///<summary>Get a Relationship for a Criteria.</summary>
        ///<param name="criteria">The Criteria.</param>
        [WebMethod]
        public Relationship GetRelationship(SearchCriteria criteria) {
            return RelationshipCache.Instance(Shared).GetRelationship(criteria);
        }
        public Relationship GetRelationship(AbstractedDatasourceConnection connection, SearchCriteria criteria) {
            return RelationshipCache.Instance(Shared).GetRelationship(connection, criteria);
        }
        public Relationship GetUncachedRelationship(SearchCriteria criteria) {
            return GetFactory().GetUncachedRelationship(criteria);
        }
        public Relationship GetUncachedRelationship(AbstractedDatasourceConnection connection, SearchCriteria criteria) {
            return GetFactory().GetUncachedRelationship (connection, criteria);
        }

        ///<summary>Get a Relationship Count for a Criteria.</summary>
        ///<param name="criteria">The Criteria.</param>
        [WebMethod]
        public long GetRelationshipCount(SearchCriteria criteria) {
            return RelationshipCountCache.Instance(Shared).GetRelationshipCount(criteria);
        }
        public long GetRelationshipCount(AbstractedDatasourceConnection connection, SearchCriteria criteria) {
            return RelationshipCountCache.Instance(Shared).GetRelationshipCount(connection, criteria);
        }
        public long GetUncachedRelationshipCount(SearchCriteria criteria) {
            return GetFactory().GetUncachedRelationshipCount(criteria);
        }
        public long GetUncachedRelationshipCount(AbstractedDatasourceConnection connection, SearchCriteria criteria) {
            return GetFactory().GetUncachedRelationshipCount (connection, criteria);
        }


        ///<summary>Unload a specific object from the cache.</summary>
        ///<param name="cacheable">The Object to be unloaded.</param>
        [WebMethod]
        public void Unload(T cacheable) {
            // Only the item cache is touched. Relationships that list this item remain until
            // UnloadRelationshipReferences or UnloadRelationship is called.
            Util.Cache.Cache.Instance(Shared).Unload(new Cacheable[] {(Cacheable) (object) cacheable});
        }
        ///<summary>Unload a Relationship.</summary>
        ///<param name="criteria">The Relationship's creating criteria.</param>
        [WebMethod]
        public void UnloadRelationship(SearchCriteria criteria) {
            RelationshipCache.Instance(Shared).Unload(criteria);
        }
        ///<summary>Unload Relationship references to a cache entry from the Relationship cache.</summary>
        ///<param name="cacheable">The object in the cache to unload references to.</param>
        [WebMethod]
        public void UnloadRelationshipReferences(T cacheable) {
            RelationshipCache.Instance(Shared).UnloadReferences((Cacheable) (object) cacheable);
        }
        ///<summary>Unload a Relationship Count.</summary>
        ///<param name="criteria">The Relationship Count's creating criteria.</param>
        [WebMethod]
        public void UnloadRelationshipCount(SearchCriteria criteria) {
            RelationshipCountCache.Instance(Shared).Unload(criteria);
        }
        ///<summary>Unload all objects from the cache.</summary>
        [WebMethod]
        public void UnloadAll() {
            Util.Cache.Cache.Instance(Shared).UnloadAll();
        }
        ///<summary>Unload all Relationships from the cache.</summary>
        [WebMethod]
        public void UnloadAllRelationships() {
            RelationshipCache.Instance(Shared).UnloadAll();
        }
        ///<summary>Unload all Relationship Counts from the cache.</summary>
        [WebMethod]
        public void UnloadAllRelationshipCounts() {
            RelationshipCountCache.Instance(Shared).UnloadAll();
        }


        /// <summary>
        /// Builds a new factory from configuration on each call. The class must resolve
        /// (Type.GetType throws otherwise) and have a public constructor taking a
        /// FactoryConfiguration.
        /// </summary>
        protected Factory GetFactory() {
            lock (this) {
                Type cFactory = Type.GetType(BrokerConfiguration.Factory.Class, true);
                return (Factory) cFactory.InvokeMember ("", BindingFlags.Public|BindingFlags.Instance|BindingFlags.CreateInstance, null, null, new FactoryConfiguration[] {BrokerConfiguration.Factory});
            }
        }

        public virtual void Write(Cacheable cacheable) {
            Factory factory = GetFactory();

            // Found at run time by its exact (Cacheable, int) signature, so an overload with other
            // parameter types does not match.
            MethodInfo addmethod = factory.GetType().GetMethod("Write", new Type[] {typeof(Cacheable), typeof(int)});
            if (addmethod == null) throw new PelroBex.Data.FactoryActionFailureException("Cannot invoke Write method on " + factory.FactoryConfiguration.Class + ": it doesn't exist or takes the wrong parameters");
            // The cache is not updated, so a cached copy stays until it is unloaded or its TTL
            // runs out.
            addmethod.Invoke(factory, new object[]{cacheable, 1});
        }
        ///<summary>Create an instance of a Cache-compatible Cacheable in the database and return it.</summary>
        ///<param name="cacheable">The Cacheable instance you want to Spawn.</param>
        ///<returns>The new Cacheable instance.</returns>
        [Obsolete("Call Add instead of Spawn")]
        public virtual Cacheable Spawn(Cacheable cacheable) {
            // Add is virtual, so overriding Add also changes Spawn.
            return Add (cacheable);
        }
        public virtual Cacheable Add(Cacheable cacheable) {
            // Only positive IDs are looked up. 0 (unspawned) or a negative ID always goes to the
            // factory.
            if (cacheable.Id > 0) {
                Cacheable addedCacheable = null;
                // Get throws for an id the datasource doesn't hold yet: that one is added.
                try { addedCacheable = (Cacheable) (object) Get(cacheable.Id); }
                catch (GetsReturnedIncorrectNumberException) { }
                // The item already exists, and Get has put it in the cache, so it is returned
                // without calling the factory's Add.
                if (addedCacheable != null) return addedCacheable;
            }
            Factory factory = GetFactory();

            MethodInfo addmethod = factory.GetType().GetMethod("Add", new Type[] {typeof(Cacheable), typeof(int), typeof(long)});
            if (addmethod == null) throw new PelroBex.Data.FactoryActionFailureException("Cannot invoke Add method on " + factory.FactoryConfiguration.Class + ": it doesn't exist or takes the wrong parameters");
            // A positive ID is passed on so the item is added under that ID. Otherwise 0 is
            // passed.
            Cacheable addedCacheable2 = (Cacheable) addmethod.Invoke (factory, new object[] {cacheable, 1, cacheable.Id > 0 ? cacheable.Id : 0L});
            // A null result is not cached.
            if (addedCacheable2 == null) return null;
            // Loading may evict the oldest entries if the cache is at its ceiling.
            Util.Cache.Cache.Instance(Shared).Load(addedCacheable2);
            return addedCacheable2;
        }
    }
}
