// Stand-in helper for the business-flow data views of Kingdee.BOS.BusinessEntity.BusinessFlow: reads and writes a named property of the wrapped object, a missing value reading as the type's default.
using System;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.BusinessEntity.BusinessFlow
{
    internal static class BusinessFlowView
    {
        public static T Get<T>(DynamicObject obj, string name)
        {
            object value = obj[name];
            if (value == null || value is DBNull)
            {
                return default(T);
            }
            if (value is T)
            {
                return (T)value;
            }
            Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (type == typeof(bool) && value is string)
            {
                return (T)(object)((string)value == "1" || string.Equals((string)value, "true", StringComparison.OrdinalIgnoreCase));
            }
            return (T)Convert.ChangeType(value, type);
        }

        public static DynamicProperty Column(DynamicObjectType dt, string name, Type type, string column, bool isPrimaryKey = false)
        {
            return dt.RegisterSimpleProperty(name, type, type.IsValueType ? Activator.CreateInstance(type) : null, false, new SimplePropertyAttribute(isPrimaryKey) { Alias = column });
        }
    }
}
