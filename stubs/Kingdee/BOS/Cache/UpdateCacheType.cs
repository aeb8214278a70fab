// Stand-in for the platform's Kingdee.BOS.Cache.UpdateCacheType: what a cache-update notice changes.
namespace Kingdee.BOS.Cache
{
    public enum UpdateCacheType
    {
        ByKey,
        ByRegion,
        Remove,
        DistributedMessage
    }
}
