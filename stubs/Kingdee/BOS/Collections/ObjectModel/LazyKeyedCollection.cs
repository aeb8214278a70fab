// Stand-in for the platform's Kingdee.BOS.Collections.ObjectModel.LazyKeyedCollection<TKey, TItem>: a list of child entities that can also be looked up by a key taken from each item.
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.Collections.ObjectModel
{
    public abstract class LazyKeyedCollection<TKey, TItem> : CollectionWithParent<TItem>
    {
        private readonly IEqualityComparer<TKey> _comparer;

        protected LazyKeyedCollection(IEqualityComparer<TKey> comparer, IList<TItem> list, object parent)
            : base(list, parent)
        {
            _comparer = comparer ?? EqualityComparer<TKey>.Default;
        }

        public TItem this[TKey key]
        {
            get
            {
                TItem item;
                if (!TryGetValue(key, out item))
                {
                    throw new KeyNotFoundException("No item has the key '" + key + "'.");
                }
                return item;
            }
        }

        public bool ContainsKey(TKey key)
        {
            TItem item;
            return TryGetValue(key, out item);
        }

        // Looked up when asked, so items whose key changes after they were added are still found.
        public bool TryGetValue(TKey key, out TItem item)
        {
            foreach (TItem candidate in this.Items.Where(i => _comparer.Equals(GetKeyForItem(i), key)))
            {
                item = candidate;
                return true;
            }
            item = default(TItem);
            return false;
        }

        protected abstract TKey GetKeyForItem(TItem item);
    }
}
