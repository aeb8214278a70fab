// Stand-in for the platform's Kingdee.BOS.Cache.UpdateCacheObjectPool: keeps the cache-update notices sent, by check code.
using System.Collections.Concurrent;

namespace Kingdee.BOS.Cache
{
    public static class UpdateCacheObjectPool
    {
        private static readonly ConcurrentDictionary<string, UpdateCacheObject> Items = new ConcurrentDictionary<string, UpdateCacheObject>();

        public static void AddOrUpdate(UpdateCacheObject item)
        {
            Items[item.CheckCode ?? string.Empty] = item;
        }
    }
}
