// Stand-in for the platform's Kingdee.BOS.Serialization.DcxmlSerializer: writes data entities as XML (one element a property, nested for complex and collection properties) and reads them back through a binder.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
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
                            actualType = itemType;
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
            return Convert.ChangeType(text, target, culture);
        }
    }
}
