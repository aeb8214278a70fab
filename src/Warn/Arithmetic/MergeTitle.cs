/*
 * Parses a merge-title template. It finds tokens shaped like {Group.a.b} and {SUM.a.b}, strips the
 * "Group." and "SUM." prefixes from them in the returned text, and records the stripped tokens in
 * the GroupItems and SumItems lists of the passed info object. For example, "Total
 * {SUM.Entry.FQty}" comes back as "Total {Entry.FQty}", with "{Entry.FQty}" added to SumItems.
 */
using Kingdee.BOS.BusinessEntity.Warn;
using Kingdee.BOS.Core.Warn;
using Kingdee.BOS.Util;

using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Kingdee.BOS.App.Core.Warn.Arithmetic
{
    [Obsolete("replace with Kingdee.BOS.App.Core.Warn.MergeTitle.MergeTitleInfo")]
    internal class MergeTitleInfoObsolete
    {
        public string Title { get; set; }
        public List<string> GroupItems;
        public List<string> SumItems;
        /// <summary>
        /// Both lists start empty, so the parse can add to them without a null check.
        /// </summary>
        public MergeTitleInfoObsolete()
        {
            GroupItems = new List<string>();
            SumItems = new List<string>();
        }
    }

    [Obsolete("replace with Kingdee.BOS.App.Core.Warn.MergeTitle.MergeTitleUtil")]
    internal class MergeTitleUtilObsloete
    {
        public static string SetMergeTitleInfo(MergeTitleInfoObsolete mergeTitleInfo, string strMergeTitle)
        {
            mergeTitleInfo.Title = strMergeTitle;
            string strFormatMergeTitle = strMergeTitle;
            // Each pattern needs braces around the prefix followed by two dot-separated word
            // segments. A token such as {SUM.FQty}, with only one segment, is not matched.
            List<string> liGroupItems = MergeTitleUtilObsloete.DistilCalculatedItems(strFormatMergeTitle, "\\{Group\\.\\w+\\.\\w+\\}");
            List<string> liSUMItems = MergeTitleUtilObsloete.DistilCalculatedItems(strFormatMergeTitle, "\\{SUM\\.\\w+\\.\\w+\\}");

            // 开始替换变量
            strFormatMergeTitle = MergeTitleUtilObsloete.ReplaceString(strFormatMergeTitle, liGroupItems, "Group.");
            strFormatMergeTitle = MergeTitleUtilObsloete.ReplaceString(strFormatMergeTitle, liSUMItems, "SUM.");

            // 添加计算结果，以备分组信息后解析
            AddCalculateItems(mergeTitleInfo, liGroupItems, liSUMItems);
            return strFormatMergeTitle;
        }

        private static void AddCalculateItems(MergeTitleInfoObsolete mergeTitleInfo, List<string> liGroupItems, List<string> liSumItems)
        {
            foreach (string item in liGroupItems)
            {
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
                // Collects every match, left to right and without overlap. A token written twice
                // in the template appears twice in the list.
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
                // string.Replace changes every occurrence of the token, so a repeated entry in the
                // list finds nothing left to replace.
                strTemp = strTemp.Replace(item, item.Replace(strReplaceString, ""));
            }
            return strTemp;
        }
    }
}
