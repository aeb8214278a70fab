// Stand-in for the platform's Kingdee.BOS.Cache.MetaVersionCacheParam: metadata versions of forms sent to the shared cache.
namespace Kingdee.BOS.Cache
{
    public class MetaVersionCacheParam
    {
        public MetaVersionCacheParam(string[] formIds, int modelTypeId, string cacheAreaKey, string version)
        {
            this.FormIds = formIds;
            this.ModelTypeId = modelTypeId;
            this.CacheAraeKey = cacheAreaKey;
            this.Version = version;
        }

        public string[] FormIds { get; set; }

        public int ModelTypeId { get; set; }

        public string CacheAraeKey { get; set; }

        public string Version { get; set; }
    }
}
