// Stand-in for the platform's Kingdee.BOS.Orm.DataEntity.DynamicObject: an entity of a DynamicObjectType holding one value a property.
using System;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.Orm.DataEntity
{
    public class DynamicObject : DataEntityBase
    {
        private object[] _values;
        private bool[] _created;

        public DynamicObject(DynamicObjectType dynamicObjectType)
        {
            if (dynamicObjectType == null)
            {
                throw new ArgumentNullException("dynamicObjectType");
            }
            this.DynamicObjectType = dynamicObjectType;
            _values = new object[dynamicObjectType.Properties.Count];
            _created = new bool[_values.Length];
        }

        public DynamicObjectType DynamicObjectType { get; private set; }

        public DynamicObjectType GetDataEntityType()
        {
            return this.DynamicObjectType;
        }

        public object this[string propertyName]
        {
            get { return this.DynamicObjectType.Properties[propertyName].GetValue(this); }
            set { this.DynamicObjectType.Properties[propertyName].SetValue(this, value); }
        }

        public object this[DynamicProperty property]
        {
            get { return property.GetValue(this); }
            set { property.SetValue(this, value); }
        }

        public object this[int index]
        {
            get { return this.DynamicObjectType.Properties[index].GetValue(this); }
            set { this.DynamicObjectType.Properties[index].SetValue(this, value); }
        }

        // Whether the object's type has a property of that name.
        public bool Contains(string propertyName)
        {
            return this.DynamicObjectType.Properties.ContainsKey(propertyName);
        }

        // The value of a property of that name, when the type has one.
        public bool TryGetValue(string propertyName, ref object value)
        {
            DynamicProperty property;
            if (!this.DynamicObjectType.Properties.TryGetValue(propertyName, out property))
            {
                return false;
            }
            value = property.GetValue(this);
            return true;
        }

        public object GetPrimaryKeyValue(bool throwOnError = false)
        {
            return OrmUtils.GetPrimaryKeyValue(this, throwOnError);
        }

        internal object GetValueCore(DynamicProperty property)
        {
            int i = Slot(property);
            if (!_created[i])
            {
                _values[i] = property.CreateValue(this);
                _created[i] = true;
            }
            return _values[i];
        }

        internal void SetValueCore(DynamicProperty property, object value)
        {
            int i = Slot(property);
            _values[i] = property.PrepareValue(this, value);
            _created[i] = true;
            this.DataEntityState.SetDirty(property, true);
        }

        // Types may gain properties after objects are made: the value store grows to match.
        private int Slot(DynamicProperty property)
        {
            int i = property.Ordinal;
            if (i >= this.DynamicObjectType.Properties.Count || !ReferenceEquals(this.DynamicObjectType.Properties[i], property))
            {
                DynamicProperty own;
                if (!this.DynamicObjectType.Properties.TryGetValue(property.Name, out own))
                {
                    throw new ArgumentException("Property '" + property.Name + "' is not a property of " + this.DynamicObjectType.Name + ".");
                }
                i = own.Ordinal;
            }
            if (i >= _values.Length)
            {
                int size = this.DynamicObjectType.Properties.Count;
                Array.Resize(ref _values, size);
                Array.Resize(ref _created, size);
            }
            return i;
        }

        // An object with a key reads as its key (a reference field's object as the id it refers to, as BusinessChartService reads a chart's data
        // source form); one without, as its type's name.
        public override string ToString()
        {
            object key = this.GetPrimaryKeyValue();
            return key == null ? this.DynamicObjectType.Name : key.ToString();
        }
    }
}
