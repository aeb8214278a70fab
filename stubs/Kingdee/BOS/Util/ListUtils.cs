// Stand-in for the platform's Kingdee.BOS.Util.ListUtils: helpers for lists and sequences.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.Util
{
    public static class ListUtils
    {
        public static bool IsEmpty<T>(this IEnumerable<T> items)
        {
            return items == null || !items.Any();
        }

        public static void AddSqlParams<T>(IList<T> target, IEnumerable<T> source)
        {
            if (target == null || source == null)
            {
                return;
            }
            foreach (T item in source.ToList())
            {
                target.Add(item);
            }
        }

        public static string JoinEx<T>(IEnumerable<T> items, string separator, bool skipEmpty = true)
        {
            if (items == null)
            {
                return string.Empty;
            }
            IEnumerable<string> values = items.Select(i => i == null ? string.Empty : i.ToString());
            if (skipEmpty)
            {
                values = values.Where(v => !string.IsNullOrWhiteSpace(v));
            }
            return string.Join(separator, values);
        }

        // The values of an id-array parameter in the element type its KDDbType stands for.
        public static object ConvertQueryParameters<T>(KDDbType dbType, T[] values)
        {
            if (dbType == KDDbType.udt_inttable)
            {
                return values.Select(v => Convert.ToInt64(v)).ToArray();
            }
            return values.Select(v => Convert.ToString(v)).ToArray();
        }
    }
}
