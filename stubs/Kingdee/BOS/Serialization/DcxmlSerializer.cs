// Stand-in for the platform's Kingdee.BOS.Serialization.DcxmlSerializer: writes data entities as XML (one element a property, nested for complex and collection properties) and reads them back through a binder.
// Plain classes without data entity attributes (the metadata containers) are written by their public properties and read back onto a given base object,
// collection items matched by their Id or Key, so that a form's XML applies over its base form and its language XML over its kernel.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.Serialization
{
    public class DcxmlSerializer
    {
        public DcxmlSerializer(DcxmlBinder binder)
        {
            this.Binder = binder ?? new DcxmlBinder();
        }

        public DcxmlBinder Binder { get; private set; }

        // Leave the primary keys of collection rows out of the text.
        public bool ColloctionIgnorePKValue { get; set; }

        // Leave out the properties marked as not stored in the database.
        public bool NeedDBIgnore { get; set; } = true;

        private CultureInfo Culture
        {
            get { return this.Binder.Culture ?? CultureInfo.InvariantCulture; }
        }

        // Write only the binder culture's text of each localised value.
        public bool OnlyLocaleVale { get; set; }

        // Take the Chinese (2052) text as the value of each localised property.
        public bool ResetLoacaleValueBy2052 { get; set; }

        public string SerializeToString(object dataEntity, object context = null)
        {
            using (StringWriter sw = new StringWriter(CultureInfo.InvariantCulture))
            {
                using (XmlWriter writer = XmlWriter.Create(sw, new XmlWriterSettings { OmitXmlDeclaration = true }))
                {
                    this.Serialize(writer, dataEntity, context);
                }
                return sw.ToString();
            }
        }

        public void Serialize(XmlWriter writer, object dataEntity, object context)
        {
            if (IsPlain(dataEntity))
            {
                writer.WriteStartElement(XmlConvert.EncodeLocalName(dataEntity.GetType().Name));
                this.WritePlain(writer, dataEntity, new List<object>());
                writer.WriteEndElement();
                return;
            }
            IDataEntityType dt = this.Binder.GetDataEntityType(dataEntity);
            writer.WriteStartElement(XmlConvert.EncodeLocalName(this.Binder.BindToName(dt)));
            this.WriteProperties(writer, dt, dataEntity, false);
            writer.WriteEndElement();
        }

        private void WriteProperties(XmlWriter writer, IDataEntityType dt, object dataEntity, bool inCollection)
        {
            foreach (IDataEntityProperty property in dt.Properties)
            {
                object value = property.GetValue(dataEntity);
                if (this.NeedDBIgnore && property is System.Reflection.ICustomAttributeProvider
                    && ((System.Reflection.ICustomAttributeProvider)property).IsDefined(typeof(Kingdee.BOS.Orm.DataEntity.DbIgnoreAttribute), true))
                {
                    continue;
                }
                if (value == null || (inCollection && this.ColloctionIgnorePKValue && dt.PrimaryKey != null && dt.PrimaryKey.Name == property.Name))
                {
                    continue;
                }
                writer.WriteStartElement(XmlConvert.EncodeLocalName(property.Name));
                if (property is ICollectionProperty)
                {
                    IDataEntityType itemType = ((ICollectionProperty)property).CollectionItemPropertyType;
                    foreach (object item in (IEnumerable)value)
                    {
                        // An item of a derived type is named by its own type, so it reads back as such.
                        IDataEntityType actualType = this.Binder.GetDataEntityType(item) ?? itemType;
                        writer.WriteStartElement(XmlConvert.EncodeLocalName(this.Binder.BindToName(actualType)));
                        this.WriteProperties(writer, actualType, item, true);
                        writer.WriteEndElement();
                    }
                }
                else if (property is IComplexProperty)
                {
                    this.WriteProperties(writer, ((IComplexProperty)property).ComplexPropertyType, value, false);
                }
                else
                {
                    writer.WriteString(value is IFormattable ? ((IFormattable)value).ToString(null, this.Culture) : value.ToString());
                }
                writer.WriteEndElement();
            }
        }

        public object DeserializeFromString(string text, object context = null)
        {
            using (StringReader sr = new StringReader(text))
            using (XmlReader reader = XmlReader.Create(sr, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }))
            {
                return this.Deserialize(reader, context);
            }
        }

        public object Deserialize(XmlReader reader, object context)
        {
            XmlDocument doc = new XmlDocument { XmlResolver = null };
            doc.Load(reader);
            XmlElement root = doc.DocumentElement;
            string rootName = XmlConvert.DecodeName(root.LocalName);
            if (context != null && IsPlain(context) && context.GetType().Name == rootName)
            {
                this.ReadPlain(root, context);
                return context;
            }
            Type plainType = this.ResolvePlainType(rootName, typeof(object));
            if (plainType != null && IsPlain(plainType))
            {
                object plain = Activator.CreateInstance(plainType, true);
                this.ReadPlain(root, plain);
                // Metadata read from its stored XML is stored under its id.
                Kingdee.BOS.Core.Metadata.AbstractBusinessMetadata metadata = plain as Kingdee.BOS.Core.Metadata.AbstractBusinessMetadata;
                if (metadata != null && string.IsNullOrEmpty(metadata.OldId))
                {
                    metadata.OldId = metadata.Id;
                }
                return plain;
            }
            Dictionary<string, string> attributes = root.Attributes.Cast<XmlAttribute>().ToDictionary(a => a.Name, a => a.Value);
            IDataEntityType dt;
            if (!this.Binder.TryBindToType(XmlConvert.DecodeName(root.LocalName), attributes, out dt))
            {
                throw new XmlException("No data entity type is bound to the element " + root.LocalName + ".");
            }
            object dataEntity = dt.CreateInstance();
            this.ReadProperties(root, dt, dataEntity);
            return dataEntity;
        }

        private void ReadProperties(XmlElement element, IDataEntityType dt, object dataEntity)
        {
            foreach (XmlElement child in element.ChildNodes.OfType<XmlElement>())
            {
                string name = XmlConvert.DecodeName(child.LocalName);
                IDataEntityProperty property = dt.Properties.Cast<IDataEntityProperty>().FirstOrDefault(p => p.Name == name);
                if (property == null)
                {
                    continue;
                }
                if (property is ICollectionProperty)
                {
                    IDataEntityType itemType = ((ICollectionProperty)property).CollectionItemPropertyType;
                    IList items = (IList)property.GetValue(dataEntity);
                    foreach (XmlElement itemElement in child.ChildNodes.OfType<XmlElement>())
                    {
                        IDataEntityType actualType;
                        if (!this.Binder.TryBindToType(XmlConvert.DecodeName(itemElement.LocalName), new Dictionary<string, string>(), out actualType))
                        {
                            // An item of a derived type the binder does not know is read in the type of its name.
                            Type named = this.ResolvePlainType(XmlConvert.DecodeName(itemElement.LocalName), typeof(object));
                            actualType = named != null && !IsPlain(named) ? OrmUtils.GetDataEntityType(named) : itemType;
                        }
                        object item = actualType.CreateInstance();
                        this.ReadProperties(itemElement, actualType, item);
                        items.Add(item);
                    }
                }
                else if (property is IComplexProperty)
                {
                    IDataEntityType complexType = ((IComplexProperty)property).ComplexPropertyType;
                    object value = property.GetValue(dataEntity) ?? complexType.CreateInstance();
                    this.ReadProperties(child, complexType, value);
                    property.SetValue(dataEntity, value);
                }
                else
                {
                    property.SetValue(dataEntity, ToValue(child.InnerText, property.PropertyType, this.Culture));
                }
            }
        }

        private static readonly Dictionary<Type, object> Defaults = new Dictionary<Type, object>();

        private static readonly Dictionary<string, Type> PlainTypes = new Dictionary<string, Type>();

        private int Lcid
        {
            get { return this.Binder.Culture == null || this.Binder.Culture.LCID == CultureInfo.InvariantCulture.LCID ? 2052 : this.Binder.Culture.LCID; }
        }

        private static bool IsPlain(object dataEntity)
        {
            return dataEntity != null && !(dataEntity is DynamicObject) && IsPlain(dataEntity.GetType());
        }

        private static bool IsPlain(Type type)
        {
            return !typeof(DynamicObject).IsAssignableFrom(type) && !IsSimple(type) && !typeof(IEnumerable).IsAssignableFrom(type) && !type.IsAbstract
                && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                && (typeof(Kingdee.BOS.Core.Metadata.AbstractElement).IsAssignableFrom(type) || OrmUtils.GetDataEntityType(type).Properties.Count == 0);
        }

        private static bool IsSimple(Type type)
        {
            Type t = Nullable.GetUnderlyingType(type) ?? type;
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || t == typeof(DateTime) || t == typeof(Guid)
                || t == typeof(TimeSpan) || t == typeof(LocaleValue) || t == typeof(Type);
        }

        // A reference to another element (a field's entity, an entity's fields) is not stored: the element stands in its own list.
        private static bool IsElementReference(Type type)
        {
            return typeof(Kingdee.BOS.Core.Metadata.FieldElement.Field).IsAssignableFrom(type) || typeof(Kingdee.BOS.Core.Metadata.EntityElement.Entity).IsAssignableFrom(type)
                || typeof(IDataEntityType).IsAssignableFrom(type) || typeof(IDataEntityProperty).IsAssignableFrom(type) || typeof(Type).IsAssignableFrom(type)
                || typeof(Delegate).IsAssignableFrom(type) || typeof(DynamicObject).IsAssignableFrom(type);
        }

        private static Type ItemType(Type listType)
        {
            Type enumerable = listType.IsGenericType && listType.GetGenericTypeDefinition() == typeof(IEnumerable<>) ? listType
                : listType.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));
            return enumerable == null ? typeof(object) : enumerable.GetGenericArguments()[0];
        }

        // The properties a plain object stores: those it can be given, and the lists it holds.
        private static IEnumerable<PropertyInfo> StoredProperties(object obj)
        {
            foreach (PropertyInfo p in obj.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                if (!p.CanRead || p.GetIndexParameters().Length > 0 || p.GetGetMethod() == null || IsElementReference(p.PropertyType) || p.IsDefined(typeof(DbIgnoreAttribute), true))
                {
                    continue;
                }
                bool list = typeof(IList).IsAssignableFrom(p.PropertyType);
                if (list && IsElementReference(ItemType(p.PropertyType)))
                {
                    continue;
                }
                // A property the object says not to store (a ShouldSerialize method, as .NET's serializers ask) is left out.
                MethodInfo should = obj.GetType().GetMethod("ShouldSerialize" + p.Name, BindingFlags.Instance | BindingFlags.Public, null, Type.EmptyTypes, null);
                if (should != null && !(bool)should.Invoke(obj, null))
                {
                    continue;
                }
                if (p.GetSetMethod() != null)
                {
                    yield return p;
                }
                else if (list)
                {
                    object first = SafeGet(p, obj);
                    if (first != null && ReferenceEquals(first, SafeGet(p, obj)))
                    {
                        yield return p;
                    }
                }
            }
        }

        private static object SafeGet(PropertyInfo p, object obj)
        {
            try
            {
                return p.GetValue(obj, null);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static object DefaultOf(Type type)
        {
            lock (Defaults)
            {
                object value;
                if (!Defaults.TryGetValue(type, out value))
                {
                    try
                    {
                        value = Activator.CreateInstance(type, true);
                    }
                    catch (Exception)
                    {
                        value = null;
                    }
                    Defaults[type] = value;
                }
                return value;
            }
        }

        private string Text(object value)
        {
            if (value == null)
            {
                return null;
            }
            LocaleValue locale = value as LocaleValue;
            if (locale != null)
            {
                return locale[this.Lcid];
            }
            return value is IFormattable ? ((IFormattable)value).ToString(null, CultureInfo.InvariantCulture) : value.ToString();
        }

        private void WritePlain(XmlWriter writer, object obj, List<object> path)
        {
            path.Add(obj);
            List<object> written = new List<object>();
            object defaults = DefaultOf(obj.GetType());
            foreach (PropertyInfo p in StoredProperties(obj))
            {
                object value = SafeGet(p, obj);
                // An object or list the object shows under two names is written once.
                if (value == null || path.Any(o => ReferenceEquals(o, value)) || (!IsSimple(value.GetType()) && written.Any(o => ReferenceEquals(o, value))))
                {
                    continue;
                }
                written.Add(value);
                if (IsSimple(p.PropertyType) || IsSimple(value.GetType()))
                {
                    string text = this.Text(value);
                    if (text == null || (this.OnlyLocaleVale && !(value is LocaleValue))
                        || (defaults != null && !(value is LocaleValue) && text == this.Text(SafeGet(p, defaults))))
                    {
                        continue;
                    }
                    writer.WriteElementString(XmlConvert.EncodeLocalName(p.Name), text);
                }
                else if (value is IEnumerable)
                {
                    List<object> items = ((IEnumerable)value).Cast<object>().Where(i => i != null && IsPlain(i) && !path.Any(o => ReferenceEquals(o, i))).ToList();
                    if (items.Count == 0)
                    {
                        continue;
                    }
                    writer.WriteStartElement(XmlConvert.EncodeLocalName(p.Name));
                    foreach (object item in items)
                    {
                        writer.WriteStartElement(XmlConvert.EncodeLocalName(item.GetType().Name));
                        this.WritePlain(writer, item, path);
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }
                else if (IsPlain(value))
                {
                    writer.WriteStartElement(XmlConvert.EncodeLocalName(p.Name));
                    if (value.GetType() != p.PropertyType)
                    {
                        writer.WriteAttributeString("type", value.GetType().Name);
                    }
                    this.WritePlain(writer, value, path);
                    writer.WriteEndElement();
                }
                else if (OrmUtils.GetDataEntityType(value).Properties.Count > 0)
                {
                    // An element of its own data entity type (a flow's chart) is written by its properties.
                    writer.WriteStartElement(XmlConvert.EncodeLocalName(p.Name));
                    this.WriteProperties(writer, OrmUtils.GetDataEntityType(value), value, false);
                    writer.WriteEndElement();
                }
            }
            path.RemoveAt(path.Count - 1);
        }

        private void ReadPlain(XmlElement element, object target)
        {
            foreach (XmlElement child in element.ChildNodes.OfType<XmlElement>())
            {
                PropertyInfo p = target.GetType().GetProperty(XmlConvert.DecodeName(child.LocalName), BindingFlags.Instance | BindingFlags.Public);
                if (p == null || p.GetIndexParameters().Length > 0)
                {
                    continue;
                }
                bool settable = p.GetSetMethod() != null;
                // A value of no declared type (a default value's expression) reads as its text.
                if (IsSimple(p.PropertyType) || (p.PropertyType == typeof(object) && !child.ChildNodes.OfType<XmlElement>().Any()))
                {
                    if (p.PropertyType == typeof(LocaleValue))
                    {
                        LocaleValue locale = (LocaleValue)SafeGet(p, target) ?? new LocaleValue();
                        locale[this.Lcid] = child.InnerText;
                        if (settable)
                        {
                            p.SetValue(target, locale, null);
                        }
                    }
                    else if (!this.OnlyLocaleVale && settable)
                    {
                        p.SetValue(target, ToValue(child.InnerText, p.PropertyType, CultureInfo.InvariantCulture), null);
                    }
                }
                else if (typeof(IList).IsAssignableFrom(p.PropertyType))
                {
                    IList list = (IList)SafeGet(p, target);
                    if (list == null && settable && !p.PropertyType.IsAbstract && !p.PropertyType.IsInterface)
                    {
                        list = (IList)Activator.CreateInstance(p.PropertyType);
                        p.SetValue(target, list, null);
                    }
                    if (list != null)
                    {
                        this.ReadItems(child, target, list, ItemType(p.PropertyType));
                    }
                }
                else
                {
                    Type type = child.HasAttribute("type") ? this.ResolvePlainType(child.GetAttribute("type"), p.PropertyType) : p.PropertyType;
                    if (type != null && !IsPlain(type) && !IsSimple(type) && !type.IsAbstract && OrmUtils.GetDataEntityType(type).Properties.Count > 0)
                    {
                        IDataEntityType dt = OrmUtils.GetDataEntityType(type);
                        object entity = dt.CreateInstance();
                        this.ReadProperties(child, dt, entity);
                        if (settable)
                        {
                            p.SetValue(target, entity, null);
                        }
                        continue;
                    }
                    if (type == null || !IsPlain(type))
                    {
                        continue;
                    }
                    object value = SafeGet(p, target);
                    if (value == null || value.GetType() != type)
                    {
                        value = Activator.CreateInstance(type, true);
                    }
                    this.ReadPlain(child, value);
                    if (settable)
                    {
                        p.SetValue(target, value, null);
                    }
                }
            }
        }

        // Items already in the list are read over where the XML names the same Id (or Key), or stands at the same place without one;
        // new items go in through the owner's Add when it has one, so that it ties them in.
        private void ReadItems(XmlElement listElement, object owner, IList list, Type itemType)
        {
            int index = 0;
            foreach (XmlElement itemElement in listElement.ChildNodes.OfType<XmlElement>())
            {
                Type type = this.ResolvePlainType(XmlConvert.DecodeName(itemElement.LocalName), itemType);
                if (type == null)
                {
                    index++;
                    continue;
                }
                XmlElement idElement = itemElement["Id"] ?? itemElement["Key"];
                object existing = null;
                if (idElement != null)
                {
                    PropertyInfo idProperty = type.GetProperty(idElement.LocalName);
                    existing = list.Cast<object>().FirstOrDefault(i => i != null && idProperty != null && idProperty.DeclaringType.IsInstanceOfType(i)
                        && string.Equals(Convert.ToString(SafeGet(idProperty, i), CultureInfo.InvariantCulture), idElement.InnerText, StringComparison.OrdinalIgnoreCase));
                }
                else if (index < list.Count && list[index] != null && list[index].GetType() == type)
                {
                    existing = list[index];
                }
                if (existing != null)
                {
                    this.ReadPlain(itemElement, existing);
                }
                else if (!this.OnlyLocaleVale)
                {
                    object item = Activator.CreateInstance(type, true);
                    this.ReadPlain(itemElement, item);
                    MethodInfo add = owner.GetType().GetMethod("Add", new[] { itemType });
                    if (add != null && add.DeclaringType != typeof(object))
                    {
                        add.Invoke(owner, new[] { item });
                    }
                    else
                    {
                        list.Add(item);
                    }
                }
                index++;
            }
        }

        // The class an element name stands for: the binder's, else the expected class or the class of that name derived from it.
        private Type ResolvePlainType(string name, Type expected)
        {
            IDataEntityType dt;
            if (this.Binder.TryBindToType(name, new Dictionary<string, string>(), out dt) && dt != null)
            {
                object instance = null;
                try
                {
                    instance = dt.CreateInstance();
                }
                catch (Exception)
                {
                }
                if (instance != null && expected.IsInstanceOfType(instance))
                {
                    return instance.GetType();
                }
            }
            if (expected.Name == name && !expected.IsAbstract && !expected.IsInterface)
            {
                return expected;
            }
            string key = expected.FullName + "|" + name;
            lock (PlainTypes)
            {
                Type type;
                if (!PlainTypes.TryGetValue(key, out type))
                {
                    type = new[] { expected == typeof(object) ? typeof(DcxmlSerializer).Assembly : expected.Assembly, typeof(DcxmlSerializer).Assembly }.Distinct().SelectMany(a => a.GetTypes())
                        .FirstOrDefault(t => t.Name == name && !t.IsAbstract && expected.IsAssignableFrom(t) && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null);
                    PlainTypes[key] = type;
                }
                return type;
            }
        }

        private static object ToValue(string text, Type type, CultureInfo culture)
        {
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            if (target == typeof(string) || target == typeof(object))
            {
                return text;
            }
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }
            if (target.IsEnum)
            {
                return Enum.Parse(target, text);
            }
            if (target == typeof(Guid))
            {
                return new Guid(text);
            }
            if (target == typeof(LocaleValue))
            {
                return new LocaleValue(text);
            }
            // A type by its name, such as an entry's key type (System.String).
            if (target == typeof(Type))
            {
                return Type.GetType(text, true);
            }
            return Convert.ChangeType(text, target, culture);
        }
    }
}
