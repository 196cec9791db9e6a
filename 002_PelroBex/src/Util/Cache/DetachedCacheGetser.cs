/*
 * Keeps a cache and ids so that a later argument-free Gets call fetches those ids from that cache.
 */
namespace PelroBex.Util.Cache
{
    public class DetachedCacheGetser {
        protected Cache mCache;
        protected long[] mIds;

        public DetachedCacheGetser(Cache cache, long[] ids) {
            mCache = cache;
            mIds = ids;
        }

        public void Gets() {
            mCache.Gets(mIds);
        }
    }
}
