// Stand-in for the platform's Kingdee.BOS.Util.DictionaryUtils: typed reads of values.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Util
{
    public static class DictionaryUtils
    {
        public static int Long2Int(this object value)
        {
            return ObjectUtils.Object2Int(value);
        }

        public static TValue GetValue<TKey, TValue>(this IDictionary<TKey, TValue> dict, TKey key)
        {
            TValue value;
            return dict != null && key != null && dict.TryGetValue(key, out value) ? value : default(TValue);
        }

        public static T GetValue<T>(IDictionary<string, object> dict, string key)
        {
            if (dict == null || key == null || !dict.TryGetValue(key, out object value) || value == null || value is DBNull)
            {
                return default(T);
            }
            if (value is T t)
            {
                return t;
            }
            Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            return (T)Convert.ChangeType(value, type);
        }
    }
}
