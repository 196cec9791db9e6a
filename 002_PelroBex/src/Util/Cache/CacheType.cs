/*
 * Distinguishes the plain item cache from the relationship cache.
 */
namespace PelroBex.Util.Cache
{
	public enum CacheType
	{
		Cache = 0,
		RelationshipCache = 1,
	}
}
