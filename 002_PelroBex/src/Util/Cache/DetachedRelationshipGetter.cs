using PelroBex.Data.Search;

namespace PelroBex.Util.Cache {
	/**
	 * Simple system-level utility class to support asynchronous requests
	 * from a relationship cache on an external thread.
	 */
	public class DetachedRelationshipGetter {
		protected RelationshipCache mRelationshipCache;
		protected SearchCriteria mCriteria;

		public DetachedRelationshipGetter(RelationshipCache relationshipCache, SearchCriteria criteria) {
			this.mRelationshipCache = relationshipCache;
			this.mCriteria = criteria;
		}

		/// <summary>
		/// Intended as a thread entry point. It performs a lookup in the relationship cache and
		/// discards the result.
		/// </summary>
		public void GetRelationship() {
			mRelationshipCache.GetRelationship(mCriteria);
		}
	}
}
