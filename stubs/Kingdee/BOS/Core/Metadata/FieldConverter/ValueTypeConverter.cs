// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FieldConverter.ValueTypeConverter: turns a value read as text into the property's value type.
using System;

namespace Kingdee.BOS.Core.Metadata.FieldConverter
{
    public class ValueTypeConverter
    {
        public object Convert(object value, Type propertyType)
        {
            if (value == null || value is DBNull || propertyType.IsInstanceOfType(value))
            {
                return value;
            }
            Type type = Nullable.GetUnderlyingType(propertyType) ?? propertyType;
            return System.Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
