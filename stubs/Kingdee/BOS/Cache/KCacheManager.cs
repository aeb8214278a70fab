// Stand-in for the platform's cache manager: an in-memory region with expiry and tags, shared by the process.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.Cache
{
    public class KCacheManager : IKCacheManager
    {
        private static readonly ConcurrentDictionary<string, ConcurrentDictionary<string, Entry>> Regions =
            new ConcurrentDictionary<string, ConcurrentDictionary<string, Entry>>();

        private readonly ConcurrentDictionary<string, Entry> items;

        internal static void ClearArea(string area)
        {
            string prefix = (area ?? string.Empty) + "\u0001";
            foreach (string key in Regions.Keys.Where(k => k.StartsWith(prefix, StringComparison.Ordinal)).ToList())
            {
                Regions[key].Clear();
            }
        }

        public KCacheManager(string region, string area)
        {
            this.items = Regions.GetOrAdd((area ?? string.Empty) + "\u0001" + (region ?? string.Empty), k => new ConcurrentDictionary<string, Entry>());
        }

        public bool IsSerial
        {
            get { return false; }
        }

        public object Get(string key)
        {
            if (key != null && this.items.TryGetValue(key, out Entry entry))
            {
                if (entry.Expires == null || entry.Expires > DateTime.Now)
                {
                    return entry.Value;
                }
                this.items.TryRemove(key, out entry);
            }
            return null;
        }

        public T Get<T>(string key)
        {
            object value = this.Get(key);
            return value is T t ? t : default(T);
        }

        public void Put(string key, object value, List<string> tags = null)
        {
            this.Store(key, value, null, tags);
        }

        public void Put(string key, object value, TimeSpan expire)
        {
            this.Store(key, value, expire, null);
        }

        public void Put(string key, object value, TimeSpan expire, List<string> tags)
        {
            this.Store(key, value, expire, tags);
        }

        public bool Set<T>(string key, T value, List<string> tags = null)
        {
            this.Store(key, value, null, tags);
            return true;
        }

        public void Remove(string key)
        {
            if (key != null)
            {
                this.items.TryRemove(key, out Entry _);
            }
        }

        public void Remove(IEnumerable<string> keys)
        {
            foreach (string key in keys ?? Enumerable.Empty<string>())
            {
                this.Remove(key);
            }
        }

        public void RemoveByTags(IEnumerable<string> tags, GetBy by)
        {
            HashSet<string> set = new HashSet<string>(tags ?? Enumerable.Empty<string>());
            foreach (KeyValuePair<string, Entry> item in this.items.ToList())
            {
                bool hit = by == GetBy.Tag ? item.Value.Tags.Overlaps(set) : set.Contains(item.Key);
                if (hit)
                {
                    this.items.TryRemove(item.Key, out Entry _);
                }
            }
        }

        public void ClearRegion()
        {
            this.items.Clear();
        }

        public void Dispose()
        {
        }

        private void Store(string key, object value, TimeSpan? expire, List<string> tags)
        {
            if (key == null)
            {
                return;
            }
            this.items[key] = new Entry
            {
                Value = value,
                Expires = expire.HasValue ? DateTime.Now + expire.Value : (DateTime?)null,
                Tags = new HashSet<string>(tags ?? Enumerable.Empty<string>())
            };
        }

        private sealed class Entry
        {
            public object Value;

            public DateTime? Expires;

            public HashSet<string> Tags;
        }
    }
}
