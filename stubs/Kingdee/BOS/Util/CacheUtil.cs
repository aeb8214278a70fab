// Stand-in for the platform's Kingdee.BOS.Util.CacheUtil: get, set and clear values of the in-memory cache by area, region and key.
using System;
using Kingdee.BOS.Cache;

namespace Kingdee.BOS.Util
{
    public static class CacheUtil
    {
        public static object GetCache(string area, string region, string key)
        {
            return KCacheManagerFactory.Instance.GetCacheManager(region, area).Get(key);
        }

        public static void SetCache(string area, string region, string key, object value)
        {
            KCacheManagerFactory.Instance.GetCacheManager(region, area).Put(key, value);
        }

        public static void SetCache(string area, string region, string key, object value, TimeSpan expire)
        {
            KCacheManagerFactory.Instance.GetCacheManager(region, area).Put(key, value, expire);
        }

        // An empty region with no key clears the whole area.
        public static void ClearCache(string area, string region, string key = null)
        {
            if (string.IsNullOrEmpty(region) && key == null)
            {
                KCacheManager.ClearArea(area);
                return;
            }
            IKCacheManager manager = KCacheManagerFactory.Instance.GetCacheManager(region, area);
            if (key == null)
            {
                manager.ClearRegion();
            }
            else
            {
                manager.Remove(key);
            }
        }

        public static object GetRCache(string area, string region, string key)
        {
            return GetCache(area, region, key);
        }

        public static void SetRCache(string area, string region, string key, object value)
        {
            SetCache(area, region, key, value);
        }

        public static void ClearRCache(string area, string region, string key = null)
        {
            ClearCache(area, region, key);
        }
    }
}
