using PelroBex.Data.Search;

namespace PelroBex.Util.Cache
{
	/// <summary>
	/// Used to make a detached request to the cache to retrieve and cache relationship count.
	/// Used to do background cross-query relationship caching without fearing losing access to a database connection.
	/// </summary>
	/// <seealso cref="RelationshipCountCache"/>
	/// <seealso cref="RelationshipCountCache.GetRelationshipCount"/>
	public class DetachedRelationshipCountGetter
	{
		/// <summary>Initialises the detached relationship getter with a relationship cache and relevant criteria.</summary>
		/// <param name="relationshipCache">Relationship cache.</param>
		/// <param name="criteria">Eq. to RelationshipCountCache.GetRelationshipCount parameter.</param>
		public DetachedRelationshipCountGetter(RelationshipCountCache relationshipCache,SearchCriteria criteria) {
			mRelationshipCache = relationshipCache;
			mCriteria = criteria;
		}

		/// <summary>The actual execution function. Retrieves and caches relationship after setup.</summary>
		public void GetRelationshipCount() {
			// The result is discarded; the call is made only so the cache fills its entry. This
			// gives it a parameterless signature that a thread start or callback can use.
			mRelationshipCache.GetRelationshipCount(mCriteria);
		}

		protected RelationshipCountCache mRelationshipCache;
		protected SearchCriteria mCriteria;
	}
}
