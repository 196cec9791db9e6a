/*
 * A caching broker that also returns a Relationship for given search criteria.
 */
using PelroBex.Util.Cache;
using PelroBex.Data.Search;

namespace PelroBex.Data
{
	public interface RelationshipCachingBroker : CachingBroker
	{
		Relationship GetRelationship(SearchCriteria criteria);
	}
}
