// Stand-in for the platform's Kingdee.BOS.Util.LinqUtil: sequence helpers beside LINQ.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Util
{
    public static class LinqUtil
    {
        public static IEnumerable<TSource> DistinctBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
        {
            HashSet<TKey> seen = new HashSet<TKey>();
            foreach (TSource item in source)
            {
                if (seen.Add(keySelector(item)))
                {
                    yield return item;
                }
            }
        }
    }
}
