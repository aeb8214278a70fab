// Stand-in for the platform's Kingdee.BOS.Orm.Metadata.DataEntity.DynamicSimpleProperty: a DynamicProperty holding a plain value.
using System;
using System.Globalization;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Orm.Metadata.DataEntity
{
    public class DynamicSimpleProperty : DynamicProperty, ISimpleProperty
    {
        private readonly object _defaultValue;

        public DynamicSimpleProperty(DynamicObjectType reflectedType, string name, int ordinal, Type propertyType, object defaultValue, bool isReadonly, object[] attributes)
            : base(reflectedType, name, ordinal, propertyType, isReadonly, attributes)
        {
            _defaultValue = defaultValue;
        }

        public override object DefaultValue
        {
            get { return _defaultValue; }
        }

        internal override object CreateValue(DynamicObject owner)
        {
            if (_defaultValue != null)
            {
                return Convert(_defaultValue);
            }
            Type type = this.PropertyType;
            if (type == null || type == typeof(string) || Nullable.GetUnderlyingType(type) != null)
            {
                return null;
            }
            if (type.IsValueType)
            {
                return Activator.CreateInstance(type);
            }
            if (type == typeof(LocaleValue))
            {
                return new LocaleValue();
            }
            return null;
        }

        internal override object PrepareValue(DynamicObject owner, object value)
        {
            return Convert(value);
        }

        internal override DynamicProperty CopyTo(DynamicObjectType reflectedType, int ordinal)
        {
            return new DynamicSimpleProperty(reflectedType, this.Name, ordinal, this.PropertyType, _defaultValue, this.IsReadOnly, this.Attributes);
        }

        private object Convert(object value)
        {
            Type type = this.PropertyType;
            if (type == null || type == typeof(object))
            {
                return value;
            }
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null || value is DBNull)
            {
                return type.IsValueType && target == type ? Activator.CreateInstance(type) : null;
            }
            if (target.IsInstanceOfType(value))
            {
                return value;
            }
            try
            {
                if (target.IsEnum)
                {
                    return value is string ? Enum.Parse(target, (string)value, true) : Enum.ToObject(target, value);
                }
                if (target == typeof(bool) && value is string)
                {
                    string text = ((string)value).Trim();
                    return text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase);
                }
                if (target == typeof(string))
                {
                    return value.ToString();
                }
                // A plain text where a text in several languages is held is the text of the default locale.
                if (target == typeof(LocaleValue) && value is string)
                {
                    return new LocaleValue((string)value);
                }
                if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(target))
                {
                    return System.Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
                }
            }
            catch (FormatException)
            {
            }
            catch (InvalidCastException)
            {
            }
            return value;
        }
    }
}
