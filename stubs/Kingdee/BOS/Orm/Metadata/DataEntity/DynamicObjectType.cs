// Stand-in for the platform's Kingdee.BOS.Orm.Metadata.DataEntity.DynamicObjectType: a data entity type built at run time from registered properties.
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Orm.Metadata.DataEntity
{
    public class DynamicObjectType : IDataEntityType
    {
        private readonly DynamicPropertyCollection _properties = new DynamicPropertyCollection();
        private readonly List<object> _attributes = new List<object>();

        public DynamicObjectType(string name)
            : this(name, null, null, DataEntityTypeFlag.Class)
        {
        }

        public DynamicObjectType(string name, DynamicObjectType baseType, Type clrType, DataEntityTypeFlag flag, params object[] attributes)
        {
            this.Name = name;
            this.BaseType = baseType;
            this.ClrType = clrType;
            this.Flag = flag;
            if (attributes != null)
            {
                _attributes.AddRange(attributes.Where(a => a != null));
            }
            if (baseType != null)
            {
                foreach (DynamicProperty property in baseType.Properties)
                {
                    _properties.Add(property.CopyTo(this, _properties.Count));
                }
            }
        }

        public string Name { get; private set; }

        public DynamicObjectType BaseType { get; private set; }

        private string _extendName;

        // A type that no extension renames keeps its own name.
        public string ExtendName
        {
            get { return _extendName ?? this.Name; }
            set { _extendName = value; }
        }

        public DataEntityCacheType CacheType { get; set; }

        public bool IsDisableCache { get; set; }

        public Type ClrType { get; private set; }

        public DataEntityTypeFlag Flag { get; private set; }

        public DynamicPropertyCollection Properties
        {
            get { return _properties; }
        }

        IDataEntityPropertyCollection IDataEntityType.Properties
        {
            get { return _properties; }
        }

        public DynamicProperty PrimaryKey
        {
            get
            {
                return _properties.FirstOrDefault(p => p is ISimpleProperty && p.IsPrimaryKey);
            }
        }

        ISimpleProperty IDataEntityType.PrimaryKey
        {
            get { return this.PrimaryKey as ISimpleProperty; }
        }

        public DynamicProperty RegisterProperty(string name, Type propertyType, object defaultValue = null, bool isReadonly = false, params object[] attributes)
        {
            return this.RegisterSimpleProperty(name, propertyType, defaultValue, isReadonly, attributes);
        }

        public DynamicProperty RegisterSimpleProperty(string name, Type propertyType, object defaultValue = null, bool isReadonly = false, params object[] attributes)
        {
            DynamicProperty property = new DynamicSimpleProperty(this, name, _properties.Count, propertyType, defaultValue, isReadonly, attributes);
            _properties.Add(property);
            return property;
        }

        public DynamicProperty RegisterComplexProperty(string name, DynamicObjectType complexType, bool isReadonly = false, params object[] attributes)
        {
            DynamicProperty property = new DynamicComplexProperty(this, name, _properties.Count, complexType, isReadonly, attributes);
            _properties.Add(property);
            return property;
        }

        public DynamicProperty RegisterCollectionProperty(string name, DynamicObjectType itemType, params object[] attributes)
        {
            DynamicProperty property = new DynamicCollectionProperty(this, name, _properties.Count, itemType, attributes);
            _properties.Add(property);
            return property;
        }

        public object CreateInstance()
        {
            if (ClrType != null && ClrType != typeof(DynamicObject) && typeof(DynamicObject).IsAssignableFrom(ClrType))
            {
                return Activator.CreateInstance(ClrType, this);
            }
            return new DynamicObject(this);
        }

        public void SetDirty(object dataEntity, bool value)
        {
            ((DataEntityBase)dataEntity).DataEntityState.SetDirty(value);
        }

        public PkSnapshotSet GetPkSnapshot(object dataEntity)
        {
            return ((DataEntityBase)dataEntity).DataEntityState.PkSnapshotSet;
        }

        public IEnumerable<IDataEntityProperty> GetDirtyProperties(object dataEntity)
        {
            return GetDirtyProperties(dataEntity, false);
        }

        public IEnumerable<IDataEntityProperty> GetDirtyProperties(object dataEntity, bool includehasDefault)
        {
            DynamicObject obj = dataEntity as DynamicObject;
            if (obj == null)
            {
                return Enumerable.Empty<IDataEntityProperty>();
            }
            return obj.DataEntityState.GetDirtyProperties(includehasDefault);
        }

        public object[] GetCustomAttributes(bool inherit)
        {
            return _attributes.ToArray();
        }

        public object[] GetCustomAttributes(Type attributeType, bool inherit)
        {
            return _attributes.Where(a => attributeType.IsInstanceOfType(a)).ToArray();
        }

        public bool IsDefined(Type attributeType, bool inherit)
        {
            return _attributes.Any(a => attributeType.IsInstanceOfType(a));
        }

        public override string ToString()
        {
            return this.Name;
        }
    }
}
