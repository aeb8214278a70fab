// Stand-in for the platform's Kingdee.BOS.Orm.Metadata.DataEntity.DynamicPropertyCollection: the properties of a DynamicObjectType, by order and by name.
using System;
using System.Collections;
using System.Collections.Generic;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Orm.Metadata.DataEntity
{
    public class DynamicPropertyCollection : IDataEntityPropertyCollection, IEnumerable<DynamicProperty>
    {
        private readonly List<DynamicProperty> _list = new List<DynamicProperty>();
        private readonly Dictionary<string, DynamicProperty> _byName = new Dictionary<string, DynamicProperty>(StringComparer.OrdinalIgnoreCase);

        public int Count
        {
            get { return _list.Count; }
        }

        public DynamicProperty this[int index]
        {
            get { return _list[index]; }
        }

        public DynamicProperty this[string name]
        {
            get
            {
                DynamicProperty property;
                if (!_byName.TryGetValue(name, out property))
                {
                    throw new ArgumentException("Property '" + name + "' does not exist.", "name");
                }
                return property;
            }
        }

        IDataEntityProperty IDataEntityPropertyCollection.this[int index]
        {
            get { return this[index]; }
        }

        IDataEntityProperty IDataEntityPropertyCollection.this[string name]
        {
            get { return this[name]; }
        }

        public bool ContainsKey(string name)
        {
            return name != null && _byName.ContainsKey(name);
        }

        public bool Contains(string name)
        {
            return ContainsKey(name);
        }

        public bool Contains(DynamicProperty property)
        {
            return _list.Contains(property);
        }

        public bool TryGetValue(string name, out DynamicProperty property)
        {
            property = null;
            return name != null && _byName.TryGetValue(name, out property);
        }

        public bool TryGetValue(string name, out IDataEntityProperty property)
        {
            DynamicProperty found;
            bool result = TryGetValue(name, out found);
            property = found;
            return result;
        }

        public int IndexOf(DynamicProperty property)
        {
            return _list.IndexOf(property);
        }

        internal void Add(DynamicProperty property)
        {
            if (_byName.ContainsKey(property.Name))
            {
                throw new ArgumentException("Property '" + property.Name + "' is already registered.");
            }
            _list.Add(property);
            _byName[property.Name] = property;
        }

        // A second name for a property already registered: found by name, walked once.
        internal void AddAlias(string name, DynamicProperty property)
        {
            _byName[name] = property;
        }

        public IEnumerator<DynamicProperty> GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _list.GetEnumerator();
        }
    }
}
