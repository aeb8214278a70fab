// Stand-in for the platform's Kingdee.BOS.Util.ObjectUtils: null/empty tests, conversions and deep copies of objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;

namespace Kingdee.BOS.Util
{
    public static class ObjectUtils
    {
        public static bool IsNullOrEmpty(this object value)
        {
            return value == null || value is DBNull || (value is string s && s.Length == 0);
        }

        public static bool IsNullOrEmptyOrWhiteSpace(this object value)
        {
            return value == null || value is DBNull || (value is string s && string.IsNullOrWhiteSpace(s));
        }

        public static bool IsEmptyPrimaryKey(object value)
        {
            if (value == null || value is DBNull)
            {
                return true;
            }
            if (value is string s)
            {
                return string.IsNullOrWhiteSpace(s) || s.Trim() == "0";
            }
            if (value is ICollection c)
            {
                return c.Count == 0;
            }
            if (value is IConvertible && value.GetType().IsPrimitive || value is decimal)
            {
                return Convert.ToDecimal(value, CultureInfo.InvariantCulture) == 0m;
            }
            return false;
        }

        public static string GetString(object value)
        {
            return value == null || value is DBNull ? string.Empty : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public static string Object2String(this object value)
        {
            return GetString(value);
        }

        public static int Object2Int(object value, int defValue = 0)
        {
            return (int)Object2Decimal(value, defValue);
        }

        public static long Object2Int64(object value, long defValue = 0)
        {
            return (long)Object2Decimal(value, defValue);
        }

        public static decimal ToDecimal(object value, decimal defValue = 0m)
        {
            return Object2Decimal(value, defValue);
        }

        public static bool Object2Bool(this object value, bool defValue = false)
        {
            if (IsNullOrEmptyOrWhiteSpace(value))
            {
                return defValue;
            }
            if (value is bool b)
            {
                return b;
            }
            string s = Convert.ToString(value, CultureInfo.InvariantCulture).Trim();
            if (bool.TryParse(s, out b))
            {
                return b;
            }
            if (decimal.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out decimal d))
            {
                return d != 0m;
            }
            return defValue;
        }

        private static decimal Object2Decimal(object value, decimal defValue)
        {
            if (IsNullOrEmptyOrWhiteSpace(value))
            {
                return defValue;
            }
            if (value is bool b)
            {
                return b ? 1m : 0m;
            }
            if (value is Enum)
            {
                return Convert.ToInt64(value, CultureInfo.InvariantCulture);
            }
            if (value is IConvertible && !(value is string))
            {
                try
                {
                    return Convert.ToDecimal(value, CultureInfo.InvariantCulture);
                }
                catch (Exception)
                {
                    return defValue;
                }
            }
            return decimal.TryParse(value.ToString().Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out decimal d) ? d : defValue;
        }

        public static void AddT2<TKey, TValue>(Dictionary<TKey, List<TValue>> dict, TKey key, TValue value)
        {
            if (!dict.TryGetValue(key, out List<TValue> list))
            {
                list = new List<TValue>();
                dict[key] = list;
            }
            list.Add(value);
        }

        public static object CreateCopy(this object value)
        {
            return DeepCopier.Copy(value, new Dictionary<object, object>(ReferenceComparer.Instance));
        }

        public static T DeepClone<T>(T value)
        {
            return (T)CreateCopy(value);
        }

        private sealed class ReferenceComparer : IEqualityComparer<object>
        {
            public static readonly ReferenceComparer Instance = new ReferenceComparer();

            public new bool Equals(object x, object y)
            {
                return ReferenceEquals(x, y);
            }

            public int GetHashCode(object obj)
            {
                return RuntimeHelpers.GetHashCode(obj);
            }
        }

        private static class DeepCopier
        {
            private static readonly MethodInfo CloneMethod = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

            public static object Copy(object value, Dictionary<object, object> copies)
            {
                if (value == null)
                {
                    return null;
                }
                Type type = value.GetType();
                if (type.IsPrimitive || type.IsEnum || value is string || value is decimal || value is DateTime || value is Guid
                    || value is Delegate || value is MemberInfo || value is Pointer || value is IntPtr
                    || value is MarshalByRefObject || value is CriticalFinalizerObject || value is CultureInfo || value is CompareInfo || value is System.Text.Encoding)
                {
                    return value;
                }
                if (copies.TryGetValue(value, out object done))
                {
                    return done;
                }
                if (value is Array array)
                {
                    Array arrayCopy = (Array)array.Clone();
                    copies[value] = arrayCopy;
                    if (!type.GetElementType().IsPrimitive)
                    {
                        int[] index = new int[array.Rank];
                        CopyArray(array, arrayCopy, 0, index, copies);
                    }
                    return arrayCopy;
                }
                object copy = CloneMethod.Invoke(value, null);
                copies[value] = copy;
                for (Type t = type; t != null; t = t.BaseType)
                {
                    foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (field.FieldType.IsPrimitive || field.FieldType == typeof(string))
                        {
                            continue;
                        }
                        field.SetValue(copy, Copy(field.GetValue(value), copies));
                    }
                }
                return copy;
            }

            private static void CopyArray(Array source, Array target, int dim, int[] index, Dictionary<object, object> copies)
            {
                for (int i = source.GetLowerBound(dim); i <= source.GetUpperBound(dim); i++)
                {
                    index[dim] = i;
                    if (dim == source.Rank - 1)
                    {
                        target.SetValue(Copy(source.GetValue(index), copies), index);
                    }
                    else
                    {
                        CopyArray(source, target, dim + 1, index, copies);
                    }
                }
            }
        }
    }
}
