// Stand-in for the platform's Kingdee.BOS.Orm.Metadata.DataEntity.DynamicProperty: a property of a DynamicObjectType; reads and writes the value a DynamicObject holds.
using System;
using System.Linq;
using System.Reflection;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Orm.Metadata.DataEntity
{
    public abstract class DynamicProperty : DynamicMetadata, IDataEntityProperty, ICustomAttributeProvider
    {
        private readonly object[] _attributes;

        protected DynamicProperty(DynamicObjectType reflectedType, string name, int ordinal, Type propertyType, bool isReadonly, object[] attributes)
        {
            this.ReflectedType = reflectedType;
            this.Name = name;
            this.Ordinal = ordinal;
            this.PropertyType = propertyType;
            this.IsReadOnly = isReadonly;
            _attributes = attributes == null ? new object[0] : attributes.Where(a => a != null).ToArray();
        }

        public DynamicObjectType ReflectedType { get; private set; }

        public int Ordinal { get; private set; }

        public Type PropertyType { get; private set; }

        public bool IsReadOnly { get; private set; }

        // The type a complex property refers to; null for other properties.
        public DynamicObjectType ComplexPropertyType
        {
            get
            {
                IComplexProperty complex = this as IComplexProperty;
                return complex == null ? null : complex.ComplexPropertyType as DynamicObjectType;
            }
        }

        public virtual object DefaultValue
        {
            get { return null; }
        }

        public virtual string Alias
        {
            get
            {
                foreach (object attribute in _attributes)
                {
                    string alias = attribute is SimplePropertyAttribute ? ((SimplePropertyAttribute)attribute).Alias
                        : attribute is ComplexPropertyAttribute ? ((ComplexPropertyAttribute)attribute).Alias
                        : attribute is CollectionPropertyAttribute ? ((CollectionPropertyAttribute)attribute).Alias
                        : null;
                    if (!string.IsNullOrEmpty(alias))
                    {
                        return alias;
                    }
                }
                return this.Name;
            }
        }

        public bool IsPrimaryKey
        {
            get { return _attributes.OfType<SimplePropertyAttribute>().Any(a => a.IsPrimaryKey); }
        }

        public object GetValue(object dataEntity)
        {
            return ToDynamicObject(dataEntity).GetValueCore(this);
        }

        public T GetValue<T>(object dataEntity)
        {
            object value = GetValue(dataEntity);
            if (value == null || value is DBNull)
            {
                return default(T);
            }
            if (value is T)
            {
                return (T)value;
            }
            return (T)Convert.ChangeType(value, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T));
        }

        public void SetValue(object dataEntity, object value)
        {
            ToDynamicObject(dataEntity).SetValueCore(this, value);
        }

        // Puts back the value a new object holds.
        public void ResetValue(object dataEntity)
        {
            DynamicObject obj = ToDynamicObject(dataEntity);
            obj.SetValueCore(this, CreateValue(obj));
        }

        public object GetValueFast(object dataEntity)
        {
            return GetValue(dataEntity);
        }

        public void SetValueFast(object dataEntity, object value)
        {
            SetValue(dataEntity, value);
        }

        public object[] GetCustomAttributes(bool inherit)
        {
            return (object[])_attributes.Clone();
        }

        public object[] GetCustomAttributes(Type attributeType, bool inherit)
        {
            return _attributes.Where(a => attributeType.IsInstanceOfType(a)).ToArray();
        }

        public bool IsDefined(Type attributeType, bool inherit)
        {
            return _attributes.Any(a => attributeType.IsInstanceOfType(a));
        }

        internal object[] Attributes
        {
            get { return _attributes; }
        }

        // The value a new object holds before anything is set.
        internal abstract object CreateValue(DynamicObject owner);

        // The value stored when one is set: converted to the property's type where it can be.
        internal virtual object PrepareValue(DynamicObject owner, object value)
        {
            return value;
        }

        // The same property for a type that extends the one it was registered on.
        internal abstract DynamicProperty CopyTo(DynamicObjectType reflectedType, int ordinal);

        private static DynamicObject ToDynamicObject(object dataEntity)
        {
            DynamicObject obj = dataEntity as DynamicObject;
            if (obj == null)
            {
                DynamicObjectView view = dataEntity as DynamicObjectView;
                obj = view == null ? null : view.DataEntity;
            }
            if (obj == null)
            {
                throw new ArgumentException("A DynamicObject is expected.", "dataEntity");
            }
            return obj;
        }

        public override string ToString()
        {
            return this.Name;
        }
    }
}
