// Stand-in for the platform's Kingdee.BOS.Orm.OrmUtils: entity helpers (types of attributed classes, primary keys, clone, walk, list sync).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Kingdee.BOS.Orm
{
    public static class OrmUtils
    {
        private static readonly ConcurrentDictionary<Type, IDataEntityType> ClrTypes = new ConcurrentDictionary<Type, IDataEntityType>();

        public static IDataEntityType GetDataEntityType(Type type)
        {
            return ClrTypes.GetOrAdd(type, t => new ClrDataEntityType(t));
        }

        public static IDataEntityType GetDataEntityType(object dataEntity)
        {
            DynamicObject obj = dataEntity as DynamicObject;
            return obj != null ? obj.DynamicObjectType : GetDataEntityType(dataEntity.GetType());
        }

        public static object GetPrimaryKeyValue(object dataEntity, bool throwOnError = true)
        {
            if (dataEntity == null)
            {
                if (throwOnError)
                {
                    throw new ArgumentNullException("dataEntity");
                }
                return null;
            }
            ISimpleProperty primaryKey = GetDataEntityType(dataEntity).PrimaryKey;
            if (primaryKey == null)
            {
                if (throwOnError)
                {
                    throw new InvalidOperationException("Type " + GetDataEntityType(dataEntity).Name + " has no primary key.");
                }
                return null;
            }
            return primaryKey.GetValue(dataEntity);
        }

        public static IEnumerable<ISimpleProperty> GetSimpleProperties(IDataEntityPropertyCollection properties, bool includeReadonly)
        {
            return properties.OfType<ISimpleProperty>().Where(p => includeReadonly || !p.IsReadOnly).ToList();
        }

        public static IEnumerable<IComplexProperty> GetComplexProperties(IDataEntityPropertyCollection properties, bool includeReadonly)
        {
            return properties.OfType<IComplexProperty>().Where(p => includeReadonly || !p.IsReadOnly).ToList();
        }

        public static IEnumerable<ICollectionProperty> GetCollectionProperties(IDataEntityPropertyCollection properties, bool includeReadonly)
        {
            return properties.OfType<ICollectionProperty>().Where(p => includeReadonly || !p.IsReadOnly).ToList();
        }

        public static object Clone(object dataEntity, bool onlyDbProperty, bool clearPrimaryKeyValue)
        {
            if (dataEntity == null)
            {
                return null;
            }
            return Clone(dataEntity, GetDataEntityType(dataEntity), onlyDbProperty, clearPrimaryKeyValue);
        }

        // A deep copy: simple values are copied (cloneable ones cloned), referenced and child
        // objects copied in turn; clearPrimaryKeyValue empties the keys of the object and its children.
        public static object Clone(object dataEntity, IDataEntityType dt, bool onlyDbProperty, bool clearPrimaryKeyValue)
        {
            if (dataEntity == null)
            {
                return null;
            }
            // The rows of an entry are copied into a new collection of the same kind.
            DynamicObjectCollection rows = dataEntity as DynamicObjectCollection;
            if (rows != null)
            {
                DynamicObjectCollection rowsCopy = (DynamicObjectCollection)Activator.CreateInstance(rows.GetType(), rows.DynamicCollectionItemPropertyType, null);
                rowsCopy.AddRange(rows.Select(r => (DynamicObject)Clone(r, r.DynamicObjectType, onlyDbProperty, clearPrimaryKeyValue)));
                return rowsCopy;
            }
            object copy = dt.CreateInstance();
            ISimpleProperty primaryKey = dt.PrimaryKey;
            foreach (IDataEntityProperty property in dt.Properties)
            {
                if (onlyDbProperty && property is ICustomAttributeProvider && ((ICustomAttributeProvider)property).IsDefined(typeof(DbIgnoreAttribute), true))
                {
                    continue;
                }
                object value = property.GetValue(dataEntity);
                if (property is ICollectionProperty)
                {
                    IEnumerable items = value as IEnumerable;
                    IList target = property.GetValue(copy) as IList;
                    if (items == null || target == null)
                    {
                        continue;
                    }
                    IDataEntityType itemType = ((ICollectionProperty)property).CollectionItemPropertyType;
                    foreach (object item in items)
                    {
                        target.Add(Clone(item, item is DynamicObject ? ((DynamicObject)item).DynamicObjectType : itemType, onlyDbProperty, clearPrimaryKeyValue));
                    }
                }
                else if (property is IComplexProperty)
                {
                    if (value != null && !property.IsReadOnly)
                    {
                        IDataEntityType complexType = value is DynamicObject ? ((DynamicObject)value).DynamicObjectType : ((IComplexProperty)property).ComplexPropertyType;
                        property.SetValue(copy, Clone(value, complexType, onlyDbProperty, false));
                    }
                }
                else if (!property.IsReadOnly)
                {
                    if (clearPrimaryKeyValue && primaryKey != null && property.Name == primaryKey.Name)
                    {
                        continue;
                    }
                    ICloneable cloneable = value as ICloneable;
                    property.SetValue(copy, value is LocaleValue ? ((LocaleValue)value).Clone() : cloneable != null && !(value is string) ? cloneable.Clone() : value);
                }
            }
            DataEntityBase source = dataEntity as DataEntityBase;
            DataEntityBase target2 = copy as DataEntityBase;
            if (source != null && target2 != null)
            {
                target2.DataEntityState.FromDatabase = !clearPrimaryKeyValue && source.DataEntityState.FromDatabase;
            }
            return copy;
        }

        // Visits the given entities, then the children of their collection properties level by
        // level, calling back once for each type with the entities of that type.
        public static void DataEntityWalker(IEnumerable<object> dataEntities, IDataEntityType dt, DataEntityWalkerCallback callback, bool includeComplex = false)
        {
            Walk(dataEntities.Where(o => o != null).ToList(), dt, callback, includeComplex, 0);
        }

        private static void Walk(List<object> dataEntities, IDataEntityType dt, DataEntityWalkerCallback callback, bool includeComplex, int level)
        {
            if (dataEntities.Count == 0)
            {
                return;
            }
            callback(new DataEntityWalkerEventArgs(dataEntities, dt, level));
            foreach (IDataEntityProperty property in dt.Properties)
            {
                if (property is ICollectionProperty)
                {
                    List<object> children = new List<object>();
                    foreach (object entity in dataEntities)
                    {
                        IEnumerable items = property.GetValue(entity) as IEnumerable;
                        if (items != null)
                        {
                            children.AddRange(items.Cast<object>().Where(o => o != null));
                        }
                    }
                    Walk(children, ((ICollectionProperty)property).CollectionItemPropertyType, callback, includeComplex, level + 1);
                }
                else if (includeComplex && property is IComplexProperty)
                {
                    List<object> children = dataEntities.Select(o => property.GetValue(o)).Where(o => o != null).ToList();
                    Walk(children, ((IComplexProperty)property).ComplexPropertyType, callback, includeComplex, level + 1);
                }
            }
        }

        // Pairs the items of source with those of target: matched pairs go to syncFunc, source
        // items without a match are converted and handed to addFunc, target items without a match
        // to removeFunc (with their index).
        public static void Sync<TSource, TTarget>(IEnumerable<TSource> sourceList, IList<TTarget> targetList, Func<TSource, TTarget, bool> equatable, Action<TSource, TTarget> syncFunc, Func<TSource, TTarget> converter, Action<IList<TTarget>, TTarget> addFunc, Action<IList<TTarget>, TTarget, int> removeFunc, bool callUpdateFuncWhenCreated)
        {
            List<TTarget> unmatched = targetList == null ? new List<TTarget>() : targetList.ToList();
            if (sourceList != null)
            {
                foreach (TSource source in sourceList)
                {
                    int index = unmatched.FindIndex(t => equatable(source, t));
                    if (index >= 0)
                    {
                        TTarget target = unmatched[index];
                        unmatched.RemoveAt(index);
                        syncFunc(source, target);
                    }
                    else
                    {
                        TTarget created = converter(source);
                        addFunc(targetList, created);
                        if (callUpdateFuncWhenCreated)
                        {
                            syncFunc(source, created);
                        }
                    }
                }
            }
            foreach (TTarget target in unmatched)
            {
                removeFunc(targetList, target, targetList.IndexOf(target));
            }
        }

        // An entity as JSON: one member a property; texts by locale id, referenced objects nested,
        // collections as arrays.
        public static string DataEntityToString(IDataEntityType dt, object dataEntity)
        {
            return ToJson(dt, dataEntity).ToString(Formatting.None);
        }

        public static object StringToDataEntity(IDataEntityType dt, string text)
        {
            object dataEntity = FromJson(dt, JObject.Parse(text));
            DataEntityBase entity = dataEntity as DataEntityBase;
            if (entity != null)
            {
                entity.DataEntityState.FromDatabase = true;
                entity.DataEntityState.SetDirty(false);
            }
            return dataEntity;
        }

        private static JToken ToJson(IDataEntityType dt, object dataEntity)
        {
            if (dataEntity == null)
            {
                return JValue.CreateNull();
            }
            JObject json = new JObject();
            foreach (IDataEntityProperty property in dt.Properties)
            {
                object value = property.GetValue(dataEntity);
                if (property is ICollectionProperty)
                {
                    IDataEntityType itemType = ((ICollectionProperty)property).CollectionItemPropertyType;
                    JArray items = new JArray();
                    foreach (object item in (value as IEnumerable) ?? new object[0])
                    {
                        items.Add(ToJson(itemType, item));
                    }
                    json[property.Name] = items;
                }
                else if (property is IComplexProperty)
                {
                    json[property.Name] = ToJson(((IComplexProperty)property).ComplexPropertyType, value);
                }
                else if (value is LocaleValue)
                {
                    JObject texts = new JObject();
                    foreach (KeyValuePair<int, string> text in (LocaleValue)value)
                    {
                        texts[text.Key.ToString()] = text.Value;
                    }
                    json[property.Name] = texts;
                }
                else
                {
                    json[property.Name] = value == null || value is DBNull ? JValue.CreateNull() : JToken.FromObject(value);
                }
            }
            return json;
        }

        private static object FromJson(IDataEntityType dt, JToken json)
        {
            if (json == null || json.Type == JTokenType.Null)
            {
                return null;
            }
            object dataEntity = dt.CreateInstance();
            foreach (IDataEntityProperty property in dt.Properties)
            {
                JToken value = json[property.Name];
                if (value == null)
                {
                    continue;
                }
                if (property is ICollectionProperty)
                {
                    IDataEntityType itemType = ((ICollectionProperty)property).CollectionItemPropertyType;
                    IList items = property.GetValue(dataEntity) as IList;
                    foreach (JToken item in value)
                    {
                        items.Add(FromJson(itemType, item));
                    }
                }
                else if (property is IComplexProperty)
                {
                    property.SetValue(dataEntity, FromJson(((IComplexProperty)property).ComplexPropertyType, value));
                }
                else if (property.PropertyType == typeof(LocaleValue))
                {
                    LocaleValue texts = new LocaleValue();
                    foreach (JProperty text in ((JObject)value).Properties())
                    {
                        texts[int.Parse(text.Name)] = (string)text.Value;
                    }
                    property.SetValue(dataEntity, texts);
                }
                else if (!property.IsReadOnly)
                {
                    property.SetValue(dataEntity, value.Type == JTokenType.Null ? null : value.ToObject(property.PropertyType));
                }
            }
            return dataEntity;
        }

        // The entity type of a class marked with the data entity attributes.
        private sealed class ClrDataEntityType : IDataEntityType
        {
            private readonly Type _type;
            private readonly Lazy<ClrPropertyCollection> _properties;

            public ClrDataEntityType(Type type)
            {
                _type = type;
                _properties = new Lazy<ClrPropertyCollection>(() => new ClrPropertyCollection(_type));
            }

            public string Name
            {
                get { return _type.Name; }
            }

            public IDataEntityPropertyCollection Properties
            {
                get { return _properties.Value; }
            }

            public ISimpleProperty PrimaryKey
            {
                get { return _properties.Value.OfType<ClrSimpleProperty>().FirstOrDefault(p => p.IsPrimaryKey); }
            }

            public DataEntityCacheType CacheType
            {
                get { return DataEntityCacheType.None; }
            }

            public bool IsDisableCache
            {
                get { return true; }
            }

            public object CreateInstance()
            {
                return Activator.CreateInstance(_type, true);
            }

            public void SetDirty(object dataEntity, bool value)
            {
            }

            public IEnumerable<IDataEntityProperty> GetDirtyProperties(object dataEntity)
            {
                return Properties.Cast<IDataEntityProperty>().ToList();
            }

            public IEnumerable<IDataEntityProperty> GetDirtyProperties(object dataEntity, bool includehasDefault)
            {
                return GetDirtyProperties(dataEntity);
            }

            public object[] GetCustomAttributes(bool inherit)
            {
                return _type.GetCustomAttributes(inherit);
            }

            public object[] GetCustomAttributes(Type attributeType, bool inherit)
            {
                return _type.GetCustomAttributes(attributeType, inherit);
            }

            public bool IsDefined(Type attributeType, bool inherit)
            {
                return _type.IsDefined(attributeType, inherit);
            }
        }

        private sealed class ClrPropertyCollection : IDataEntityPropertyCollection
        {
            private readonly List<ClrProperty> _list = new List<ClrProperty>();

            public ClrPropertyCollection(Type type)
            {
                foreach (PropertyInfo info in type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (info.IsDefined(typeof(SimplePropertyAttribute), true))
                    {
                        _list.Add(new ClrSimpleProperty(info, _list.Count));
                    }
                    else if (info.IsDefined(typeof(ComplexPropertyAttribute), true))
                    {
                        _list.Add(new ClrComplexProperty(info, _list.Count));
                    }
                    else if (info.IsDefined(typeof(CollectionPropertyAttribute), true))
                    {
                        _list.Add(new ClrCollectionProperty(info, _list.Count));
                    }
                }
            }

            public int Count
            {
                get { return _list.Count; }
            }

            public IDataEntityProperty this[int index]
            {
                get { return _list[index]; }
            }

            public IDataEntityProperty this[string name]
            {
                get
                {
                    ClrProperty property = _list.FirstOrDefault(p => p.Name == name);
                    if (property == null)
                    {
                        throw new ArgumentException("Property '" + name + "' does not exist.", "name");
                    }
                    return property;
                }
            }

            public bool ContainsKey(string name)
            {
                return _list.Any(p => p.Name == name);
            }

            public bool Contains(string name)
            {
                return ContainsKey(name);
            }

            public bool TryGetValue(string name, out IDataEntityProperty property)
            {
                property = _list.FirstOrDefault(p => p.Name == name);
                return property != null;
            }

            public IEnumerator GetEnumerator()
            {
                return _list.GetEnumerator();
            }
        }

        private abstract class ClrProperty : IDataEntityProperty, ICustomAttributeProvider
        {
            protected ClrProperty(PropertyInfo info, int ordinal)
            {
                this.Info = info;
                this.Ordinal = ordinal;
            }

            protected PropertyInfo Info { get; private set; }

            public string Name
            {
                get { return this.Info.Name; }
            }

            public virtual string Alias
            {
                get { return this.Info.Name; }
            }

            public Type PropertyType
            {
                get { return this.Info.PropertyType; }
            }

            public int Ordinal { get; private set; }

            public object GetValueFast(object dataEntity)
            {
                return this.GetValue(dataEntity);
            }

            public virtual bool IsReadOnly
            {
                get { return !this.Info.CanWrite; }
            }

            public object GetValue(object dataEntity)
            {
                return this.Info.GetValue(dataEntity, null);
            }

            public virtual void SetValue(object dataEntity, object value)
            {
                this.Info.SetValue(dataEntity, value, null);
            }

            public object[] GetCustomAttributes(bool inherit)
            {
                return this.Info.GetCustomAttributes(inherit);
            }

            public object[] GetCustomAttributes(Type attributeType, bool inherit)
            {
                return this.Info.GetCustomAttributes(attributeType, inherit);
            }

            public bool IsDefined(Type attributeType, bool inherit)
            {
                return this.Info.IsDefined(attributeType, inherit);
            }
        }

        private sealed class ClrSimpleProperty : ClrProperty, ISimpleProperty
        {
            public ClrSimpleProperty(PropertyInfo info, int ordinal)
                : base(info, ordinal)
            {
            }

            private SimplePropertyAttribute Attribute
            {
                get { return (SimplePropertyAttribute)this.Info.GetCustomAttributes(typeof(SimplePropertyAttribute), true).First(); }
            }

            public override string Alias
            {
                get { return string.IsNullOrEmpty(this.Attribute.Alias) ? this.Name : this.Attribute.Alias; }
            }

            public bool IsPrimaryKey
            {
                get { return this.Attribute.IsPrimaryKey; }
            }
        }

        private sealed class ClrComplexProperty : ClrProperty, IComplexProperty
        {
            public ClrComplexProperty(PropertyInfo info, int ordinal)
                : base(info, ordinal)
            {
            }

            public IDataEntityType ComplexPropertyType
            {
                get { return GetDataEntityType(this.PropertyType); }
            }
        }

        private sealed class ClrCollectionProperty : ClrProperty, ICollectionProperty
        {
            public ClrCollectionProperty(PropertyInfo info, int ordinal)
                : base(info, ordinal)
            {
            }

            public IDataEntityType CollectionItemPropertyType
            {
                get
                {
                    Type list = this.PropertyType.IsGenericType && this.PropertyType.GetGenericTypeDefinition() == typeof(IEnumerable<>)
                        ? this.PropertyType
                        : this.PropertyType.GetInterfaces().First(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));
                    return GetDataEntityType(list.GetGenericArguments()[0]);
                }
            }

            public override bool IsReadOnly
            {
                get { return false; }
            }

            // A collection without a setter is filled in place.
            public override void SetValue(object dataEntity, object value)
            {
                if (this.Info.CanWrite)
                {
                    base.SetValue(dataEntity, value);
                    return;
                }
                IList target = (IList)GetValue(dataEntity);
                target.Clear();
                foreach (object item in (IEnumerable)value)
                {
                    target.Add(item);
                }
            }
        }
    }
}
