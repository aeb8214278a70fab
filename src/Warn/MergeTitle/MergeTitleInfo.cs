/*
 * Holds the result of parsing a merge title: the title as given, plus the Group tokens and SUM
 * tokens collected from it.
 */
using System.Collections.Generic;


using Kingdee.BOS.Core.Warn.Message;
using Kingdee.BOS.BusinessEntity.Warn;

namespace Kingdee.BOS.App.Core.Warn.MergeTitle
{
    /// <summary>
    /// 合并标题解析结果
    /// </summary>
    public class MergeTitleInfo
    {
        public string Title { get; set; }
        public List<string> GroupItems;
        public List<string> SumItems;
        /// <summary>
        /// Both lists start empty, so parsing code can add to them without a null check.
        /// </summary>
        public MergeTitleInfo()
        {
            GroupItems = new List<string>();
            SumItems = new List<string>();
        }
    }
}
