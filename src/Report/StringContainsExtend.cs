/*
 * Provides a string extension that counts a substring as found only when one of its occurrences is
 * followed by a space, a comma or the end of the source.
 */
using System;

namespace Kingdee.BOS.App.Core.Report
{
    /// <summary>
    /// 特殊处理判断字符窜关键字，防止其中包含
    /// </summary>
    public static class StringContainsExtend
    {
        /// <summary>
        /// 特殊处理判断字符窜关键字，防止其中包含
        /// </summary>
        /// <param name="source"></param>
        /// <param name="target"></param>
        /// <returns></returns>
        public static bool ContainsEx(this string source, string target)
        {
            var containsDefault = source.Contains(target);
            if (!containsDefault)
            {
                return false;
            }
            // 为字符窜追加防止单词，防止出现末尾相同情况
            var appendEx = source + " ";
            // The appended space lets a match at the very end count. For source "a,bc" and target
            // "b", neither "b " nor "b," occurs, so the result is false.
            var containterResult = appendEx.Contains(target + " ") || appendEx.Contains(target + ",");
            if (containterResult)
            {
                return true;
            }
            return false;
        }

    }
}
