// Stand-in for the platform's Kingdee.BOS.Cache.KCacheManagerFactory: hands out in-memory cache regions.
namespace Kingdee.BOS.Cache
{
    public class KCacheManagerFactory
    {
        public static KCacheManagerFactory Instance { get; } = new KCacheManagerFactory();

        public IKCacheManager GetCacheManager(string region, string area)
        {
            return new KCacheManager(region, area);
        }

        // There is one in-memory cache, so the local and the shared one are the same.
        public IKCacheManager GetCacheManager(string region, string area, bool useLocalCache)
        {
            return new KCacheManager(region, area);
        }

        public void ClearAllCache(Context ctx)
        {
            KCacheManager.ClearArea(ctx.DBId);
            KCacheManager.ClearArea(ctx.GetDBCacheKey());
            KCacheManager.ClearArea(ctx.GetAreaCacheKey());
        }

        public IKCacheManager GetMetadataCacheManager(Context ctx)
        {
            return new KCacheManager("BOS_MetadataCache", ctx == null ? string.Empty : ctx.DBId);
        }
    }
}
