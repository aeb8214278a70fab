// Stand-in for the platform's Kingdee.BOS.Orm.DataEntity.DynamicObjectCollection: the child objects of a collection property, or a list of objects of one type.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.Orm.DataEntity
{
    public class DynamicObjectCollection : Collection<DynamicObject>
    {
        private object _parent;
        private readonly List<DynamicObject> _deleteRows = new List<DynamicObject>();

        public DynamicObjectCollection(DynamicObjectType dynamicCollectionItemPropertyType)
            : this(dynamicCollectionItemPropertyType, null)
        {
        }

        public DynamicObjectCollection(DynamicObjectType dynamicCollectionItemPropertyType, object parent)
        {
            this.DynamicCollectionItemPropertyType = dynamicCollectionItemPropertyType;
            _parent = parent;
        }

        public DynamicObjectType DynamicCollectionItemPropertyType { get; private set; }

        public PkSnapshot PkSnapshot { get; set; }

        // The rows removed from the collection.
        public List<DynamicObject> DeleteRows
        {
            get { return _deleteRows; }
        }

        public object Parent
        {
            get { return _parent; }
            set
            {
                _parent = value;
                foreach (DynamicObject item in this)
                {
                    item.Parent = value;
                }
            }
        }

        public void AddRange(IEnumerable<DynamicObject> items)
        {
            foreach (DynamicObject item in items)
            {
                Add(item);
            }
        }

        // A stable sort by the key of each item.
        public void Sort<TKey>(Func<DynamicObject, TKey> keySelector, IComparer<TKey> comparer)
        {
            List<DynamicObject> sorted = this.OrderBy(keySelector, comparer ?? Comparer<TKey>.Default).ToList();
            for (int i = 0; i < sorted.Count; i++)
            {
                base.SetItem(i, sorted[i]);
            }
        }

        protected override void InsertItem(int index, DynamicObject item)
        {
            if (item != null && _parent != null)
            {
                item.Parent = _parent;
            }
            _deleteRows.Remove(item);
            base.InsertItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            if (this[index] != null)
            {
                _deleteRows.Add(this[index]);
            }
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (DynamicObject item in this)
            {
                if (item != null)
                {
                    _deleteRows.Add(item);
                }
            }
            base.ClearItems();
        }

        protected override void SetItem(int index, DynamicObject item)
        {
            if (item != null && _parent != null)
            {
                item.Parent = _parent;
            }
            if (this[index] != null && !ReferenceEquals(this[index], item))
            {
                _deleteRows.Add(this[index]);
            }
            base.SetItem(index, item);
        }
    }
}
