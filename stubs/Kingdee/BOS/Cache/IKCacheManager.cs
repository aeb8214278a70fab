// Stand-in for the platform's Kingdee.BOS.Cache.IKCacheManager: one region of one area of the cache.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Cache
{
    public enum GetBy
    {
        Key,
        Tag
    }

    public interface IKCacheManager : IDisposable
    {
        bool IsSerial { get; }

        object Get(string key);

        T Get<T>(string key);

        void Put(string key, object value, List<string> tags = null);

        void Put(string key, object value, TimeSpan expire);

        void Put(string key, object value, TimeSpan expire, List<string> tags);

        bool Set<T>(string key, T value, List<string> tags = null);

        void Remove(string key);

        void Remove(IEnumerable<string> keys);

        void RemoveByTags(IEnumerable<string> tags, GetBy by);

        void ClearRegion();
    }
}
