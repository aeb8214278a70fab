// Stand-in for the platform's Kingdee.BOS.Core.Metadata.PreInsertData.AbstractPreInsertData: base of the pre-insert records: written as XML of their public
// properties, and turned into data objects by property name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.Core.Metadata.PreInsertData
{
    public abstract class AbstractPreInsertData : IPreInsertData
    {
        public virtual string Id { get; set; }

        public string CDT { get; set; }

        // The simple (and localized) values of the data object the record was taken from, by property name.
        protected Dictionary<string, object> Values { get; } = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        // Takes the values of a data object; the record's id is its "Id".
        public virtual void SetValue(DynamicObject data)
        {
            foreach (DynamicProperty property in data.DynamicObjectType.Properties)
            {
                object value = property.GetValue(data);
                if (value == null || IsSimple(value.GetType()) || value is LocaleValue)
                {
                    this.Values[property.Name] = value;
                }
            }
            object id;
            if (this.Values.TryGetValue("Id", out id) && id != null)
            {
                this.Id = id.ToString();
            }
        }

        public virtual string SerializeToString()
        {
            return ToXml(this, this.GetType().Name).ToString();
        }

        public virtual DynamicObject BuildDynamicObject(DynamicObjectType dynamicObjectType)
        {
            DynamicObject data = new DynamicObject(dynamicObjectType);
            foreach (KeyValuePair<string, object> value in this.Values)
            {
                if (dynamicObjectType.Properties.ContainsKey(value.Key))
                {
                    data[value.Key] = value.Value;
                }
            }
            foreach (PropertyInfo property in this.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && IsSimple(p.PropertyType)))
            {
                if (dynamicObjectType.Properties.ContainsKey(property.Name))
                {
                    data[property.Name] = property.GetValue(this, null);
                }
            }
            return data;
        }

        private static XElement ToXml(object value, string name)
        {
            XElement element = new XElement(name);
            foreach (PropertyInfo property in value.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.GetIndexParameters().Length == 0))
            {
                object propertyValue = property.GetValue(value, null);
                if (propertyValue == null)
                {
                    continue;
                }
                if (IsSimple(property.PropertyType) || propertyValue is LocaleValue)
                {
                    element.Add(new XElement(property.Name, propertyValue.ToString()));
                }
                else if (propertyValue is IEnumerable)
                {
                    XElement items = new XElement(property.Name);
                    foreach (object item in (IEnumerable)propertyValue)
                    {
                        if (item != null)
                        {
                            items.Add(IsSimple(item.GetType()) ? new XElement("Item", item.ToString()) : ToXml(item, item.GetType().Name));
                        }
                    }
                    element.Add(items);
                }
            }
            return element;
        }

        private static bool IsSimple(Type type)
        {
            Type t = Nullable.GetUnderlyingType(type) ?? type;
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || t == typeof(DateTime) || t == typeof(Guid);
        }
    }
}
