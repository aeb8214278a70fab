// Stand-in for the platform's Kingdee.BOS.Util.DBReaderUtils: typed reads of data reader columns, null-safe.
using System;
using System.Data;

namespace Kingdee.BOS.Util
{
    public static class DBReaderUtils
    {
        public static string GetString(this IDataRecord reader, string column)
        {
            object value = reader[column];
            return value == null || value is DBNull ? string.Empty : Convert.ToString(value);
        }

        public static int GetInt(this IDataRecord reader, string column)
        {
            object value = reader[column];
            return value == null || value is DBNull ? 0 : Convert.ToInt32(value);
        }

        public static int? GetIntEx(this IDataRecord reader, string column)
        {
            object value = reader[column];
            return value == null || value is DBNull ? (int?)null : Convert.ToInt32(value);
        }

        public static int GetIntCompatibleNull(this IDataRecord reader, string column, int defValue = 0)
        {
            return GetIntEx(reader, column) ?? defValue;
        }

        public static bool GetBoolean(this IDataRecord reader, string column)
        {
            return ObjectUtils.Object2Bool(reader[column]);
        }

        public static DateTime GetDateTime(this IDataRecord reader, string column)
        {
            object value = reader[column];
            return value == null || value is DBNull ? DateTime.MinValue : Convert.ToDateTime(value);
        }

        public static T GetValue<T>(this IDataRecord reader, string column)
        {
            return ConvertTo<T>(reader[column]);
        }

        public static T GetValue<T>(this IDataRecord reader, int index)
        {
            return ConvertTo<T>(reader[index]);
        }

        public static T GetValue<T>(this IDataRecord reader, int index, Func<object, T> converter)
        {
            object value = reader[index];
            return value == null || value is DBNull ? default(T) : converter(value);
        }

        public static T GetValue<T>(this IDataRecord reader, string column, Func<object, T> converter)
        {
            object value = reader[column];
            return value == null || value is DBNull ? default(T) : converter(value);
        }

        private static T ConvertTo<T>(object value)
        {
            if (value == null || value is DBNull)
            {
                return default(T);
            }
            if (value is T t)
            {
                return t;
            }
            Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (type.IsEnum)
            {
                return (T)Enum.ToObject(type, Convert.ToInt64(value));
            }
            if (type == typeof(Guid))
            {
                return (T)(object)Guid.Parse(value.ToString());
            }
            return (T)Convert.ChangeType(value, type);
        }
    }
}
