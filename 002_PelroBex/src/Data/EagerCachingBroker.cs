/*
 * A relationship caching broker that also accepts an eager-cache notification.
 */
namespace PelroBex.Data
{
	public interface EagerCachingBroker : RelationshipCachingBroker
	{
		void EagerCacheNotification();
	}
}
