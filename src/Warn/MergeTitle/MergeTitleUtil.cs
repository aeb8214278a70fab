/*
 * Parses merge-title templates and looks up their grouping variables. SetMergeTitleInfo finds
 * {Group.a.b} and {SUM.a.b} tokens, strips the prefixes in the returned text, and records the
 * stripped tokens in a MergeTitleInfo. GetParseFormatMergeTitle runs that parse on each language
 * of a localized template and keeps only the rewritten text. GetMergeTitleVariableFieldCollection
 * then maps each recorded Group token to the first variable field whose key matches, ignoring
 * case.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Text.RegularExpressions;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core.Warn;
using Kingdee.BOS.Core.Warn.Message;

namespace Kingdee.BOS.App.Core.Warn.MergeTitle
{
    /// <summary>
    /// 合并标题工具类
    /// </summary>
    public class MergeTitleUtil
    {
        /// <summary>
        /// 获取需要解析数据（不支持数据库中变量字段）
        /// </summary>
        /// <param name="formatMergeTitle"></param>
        /// <returns></returns>
        public static LocaleValue GetParseFormatMergeTitle(LocaleValue formatMergeTitle)
        {
            // 这里只解析变更数据，对于数据库中变量字段统一延迟解析
            if (formatMergeTitle != null)
            {
                // Each language gets a fresh MergeTitleInfo that is thrown away afterwards. Only
                // the rewritten text is stored under the same language key.
                LocaleValue parseFormatMergeTitle = new LocaleValue();
                string strFormatMergeTitle = string.Empty;
                foreach (var item in formatMergeTitle)
                {
                    strFormatMergeTitle = SetMergeTitleInfo(new MergeTitleInfo(), item.Value);
                    parseFormatMergeTitle[item.Key] = strFormatMergeTitle;
                }
                return parseFormatMergeTitle;
            }
            // A null template is returned as null.
            return formatMergeTitle;
        }

        public static string SetMergeTitleInfo(MergeTitleInfo mergeTitleInfo, string strMergeTitle)
        {
            mergeTitleInfo.Title = strMergeTitle;
            string strFormatMergeTitle = strMergeTitle;
            // A token needs braces, the prefix, and two dot-separated word segments, as in
            // {Group.Head.FDept}. A token with only one segment is left untouched.
            List<string> liGroupItems = MergeTitleUtil.DistilCalculatedItems(strFormatMergeTitle, "\\{Group\\.\\w+\\.\\w+\\}");
            List<string> liSUMItems = MergeTitleUtil.DistilCalculatedItems(strFormatMergeTitle, "\\{SUM\\.\\w+\\.\\w+\\}");

            // 开始替换变量
            strFormatMergeTitle = MergeTitleUtil.ReplaceString(strFormatMergeTitle, liGroupItems, "Group.");
            // Example: "Total {SUM.Entry.FQty}" becomes "Total {Entry.FQty}". Braces are kept, so
            // the stripped token can still be found in the text later.
            strFormatMergeTitle = MergeTitleUtil.ReplaceString(strFormatMergeTitle, liSUMItems, "SUM.");

            // 添加计算结果，以备分组信息后解析
            AddCalculateItems(mergeTitleInfo, liGroupItems, liSUMItems);
            return strFormatMergeTitle;
        }

        private static void AddCalculateItems(MergeTitleInfo mergeTitleInfo, List<string> liGroupItems, List<string> liSumItems)
        {
            foreach (string item in liGroupItems)
            {
                // Example: "{Group.Head.FDept}" is stored as "{Head.FDept}", with its braces still
                // present.
                mergeTitleInfo.GroupItems.Add(item.Replace("Group.", ""));
            }
            foreach (string item in liSumItems)
            {
                mergeTitleInfo.SumItems.Add(item.Replace("SUM.", ""));
            }
        }

        private static List<string> DistilCalculatedItems(string strMergeMessageTitle, string strMatchRule)
        {
            List<string> liCalculatedItems = new List<string>();

            Match itemGroupMatch = Regex.Match(strMergeMessageTitle, strMatchRule);
            if (itemGroupMatch.Success)
            {
                // Collects every non-overlapping match from left to right. Duplicate tokens are
                // kept as separate entries.
                while (itemGroupMatch.Success)
                {
                    liCalculatedItems.Add(itemGroupMatch.Value);
                    itemGroupMatch = itemGroupMatch.NextMatch();
                }
            }
            return liCalculatedItems;
        }

        private static string ReplaceString(string strGoal, List<string> liMatch, string strReplaceString)
        {
            string strTemp = strGoal;
            foreach (string item in liMatch)
            {
                // string.Replace changes every occurrence of the token at once, so a repeated list
                // entry leaves nothing further to replace.
                strTemp = strTemp.Replace(item, item.Replace(strReplaceString, ""));
            }
            return strTemp;
        }


        /// <summary>
        /// 获取合并合并标题变量集合
        /// </summary>
        /// <param name="mergeTitleInfo"></param>
        /// <param name="allVariableFieldCollection"></param>
        /// <returns></returns>
        public static VariableFieldCollection GetMergeTitleVariableFieldCollection(MergeTitleInfo mergeTitleInfo, VariableFieldCollection allVariableFieldCollection)
        {
            VariableFieldCollection collection = new VariableFieldCollection();

            List<string> liGroupItems = mergeTitleInfo.GroupItems;
            // With no Group items, an empty collection is returned.
            if (!ListUtils.IsEmpty(liGroupItems))
            {
                WarnVariableField field;
                foreach (var item in liGroupItems)
                {
                    // Example: "{Head.FDept}" becomes "Head.FDept" and is compared with each
                    // field's Key, ignoring case. Only the first matching field is added, and a
                    // token with no match adds nothing.
                    string key = item.TrimStart('{').TrimEnd('}');
                    field = allVariableFieldCollection.FirstOrDefault(c => StringUtils.EqualsIgnoreCase(c.Key, key));
                    if (field != null)
                    {
                        collection.Add(field);
                    }
                }
            }
            return collection;
        }
    }
}
