// Stand-in for the platform's Kingdee.BOS.Orm.DataEntity.DynamicObjectViewCollection<T>: the items of a DynamicObjectCollection seen through their typed views.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.Orm.DataEntity
{
    public class DynamicObjectViewCollection<T> : IEnumerable<T> where T : DynamicObjectView
    {
        private readonly DynamicObjectCollection _items;
        private readonly Func<DynamicObject, T> _view;

        public DynamicObjectViewCollection(DynamicObjectCollection items, Func<DynamicObject, T> view)
        {
            _items = items;
            _view = view;
        }

        public DynamicObjectCollection DataEntities
        {
            get { return _items; }
        }

        public int Count
        {
            get { return _items.Count; }
        }

        public T this[int index]
        {
            get { return _view(_items[index]); }
        }

        public void Add(T item)
        {
            _items.Add(item.DataEntity);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _items.Select(_view).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
