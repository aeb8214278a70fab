// Stand-in for the platform's Kingdee.BOS.Orm.DataEntity.PropertyConverterAttribute: names the converter of a property's stored value.
using System;

namespace Kingdee.BOS.Orm.DataEntity
{
    [AttributeUsage(AttributeTargets.Property)]
    public class PropertyConverterAttribute : Attribute
    {
        public PropertyConverterAttribute(Type converterType)
        {
            this.ConverterType = converterType;
        }

        public Type ConverterType { get; private set; }
    }
}
