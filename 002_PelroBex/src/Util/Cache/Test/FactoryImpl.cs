/*
 * Fabricates cacheable objects and relationships for cache tests instead of reading a data source.
 * The overloads that take a connection ignore it and delegate to the plain ones.
 */
using System;
using System.Collections;

using PelroBex.Data;
using PelroBex.Data.Search;

namespace PelroBex.Util.Cache.Test
{
	public class FactoryImpl : Factory
	{
		public FactoryConfiguration FactoryConfiguration { get {return null;} }

		public Cacheable[] GetsUncached(long[] ids) {
			// Construct actuals
			IList actual = new ArrayList();
			// Every call creates new CacheableImpl instances stamped with the current time, even
			// for duplicate or repeated ids.
			foreach (long id in ids)
				actual.Add(new CacheableImpl(id,DateTime.Now));
			// The array's runtime type is CacheableImpl[], so storing any other Cacheable into it
			// throws ArrayTypeMismatchException.
			Cacheable[] c = new CacheableImpl[actual.Count];
			actual.CopyTo(c,0);
			return c;
		}

		public Relationship GetUncachedRelationship(SearchCriteria criteria) {
			// Only the first term is read, and it throws if the criteria has no terms. Its
			// normalised value must be a whole number.
			SearchTerm term = criteria.GetTerms()[0];
			long nval = Convert.ToInt64(term.NormalisedValue);
			// A value of 0 yields ids 1 to 6 with relevance 100, 90, 80, 70, 60 and 50, all
			// modified now. Any other value, such as 3, yields three empty parallel arrays.
			return new Relationship(criteria,nval==0 ? new long[]{1,2,3,4,5,6}:new long[0],nval==0 ? new short[]{100,90,80,70,60,50}:new short[0],nval==0 ? new DateTime[]{DateTime.Now,DateTime.Now,DateTime.Now,DateTime.Now,DateTime.Now,DateTime.Now}:new DateTime[0]);
		}
		public long GetUncachedRelationshipCount(SearchCriteria criteria) {
			return 0;
		}

		public virtual Cacheable[] GetsUncached(AbstractedDatasourceConnection connection,long[] ids) {
			return GetsUncached(ids);
		}
		public Relationship GetUncachedRelationship(AbstractedDatasourceConnection connection,SearchCriteria criteria) {
			return GetUncachedRelationship(criteria);
		}
		public long GetUncachedRelationshipCount(AbstractedDatasourceConnection connection,SearchCriteria criteria) {
			return GetUncachedRelationshipCount(criteria);
		}
	}
}
