/*
 * Serves stored test objects as a Factory from the in-memory Hashtable mTests, which subclasses
 * fill. GetsUncached resolves each id through Get in order. The overloads that take a connection
 * ignore it and delegate to the plain ones. Relationship lookups always yield null and counts
 * yield 0.
 */
using System.Collections;

using PelroBex.Data;
using PelroBex.Data.Search;

namespace PelroBex.Data {
	/// <summary>
	/// This is a dummy factory useful for testing your cache implimentations.
	/// All items stored in the db hashtable here will be forced onto the cache.
	/// </summary>
	public abstract class TestFactory : Factory
	{
		protected TestFactory() {

		}

		/// <summary>
		/// The Hashtable indexer returns null for an absent key, so a missing id throws. Keys must
		/// be stored as long, because a boxed int 5 never matches a boxed long 5.
		/// </summary>
		protected virtual PelroBex.Util.Cache.Cacheable Get(long id) {
			if (mTests[id]==null)
				throw new DomainObjectNotFoundException("Could not find "+GetType().Name+"-spawned object of Id #"+id+".");
			// A stored value that is not Cacheable throws InvalidCastException here.
			return (PelroBex.Util.Cache.Cacheable)mTests[id];
		}
		public FactoryConfiguration FactoryConfiguration { get {return null;} }

        public virtual PelroBex.Util.Cache.Cacheable[] GetsUncached(AbstractedDatasourceConnection connection,long[] ids) {
			return GetsUncached(ids);
		}
		public virtual PelroBex.Util.Cache.Cacheable[] GetsUncached(long[] ids) {
			// Results keep the order and length of ids, and a duplicate id repeats the same
			// object. One missing id aborts the whole batch with the not-found exception.
			PelroBex.Util.Cache.Cacheable[] returnValue = new PelroBex.Util.Cache.Cacheable[ids.Length];
			int i=0;
			foreach (long id in ids)
				returnValue[i++]=Get(id);
			return returnValue;
		}

		public PelroBex.Util.Cache.Relationship GetUncachedRelationship(AbstractedDatasourceConnection connection,SearchCriteria criteria) {
			return GetUncachedRelationship(criteria);
		}
		public PelroBex.Util.Cache.Relationship GetUncachedRelationship(SearchCriteria criteria) {
			return null;
		}
		public long GetUncachedRelationshipCount(AbstractedDatasourceConnection connection,SearchCriteria criteria) {
			return GetUncachedRelationshipCount(criteria);
		}
		public long GetUncachedRelationshipCount(SearchCriteria critiera) {
			return 0;
		}

		// Members
		protected Hashtable mTests = new Hashtable();
	}
}
