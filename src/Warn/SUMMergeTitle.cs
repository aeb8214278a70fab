/*
 * Totals numeric fields named by title placeholders across all warning rows, and maps each
 * placeholder to its total as a two-decimal string. Both overloads work the same way. The first
 * reads each row's DataRow directly. The second skips rows that lack the field.
 */
using System;
using System.Collections.Generic;
using Kingdee.BOS.Core.Warn.Message;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.App.Core.Warn
{
    /// <summary>
    /// 消息合并标题中，需要添加合计
    /// </summary>
    public class SUMMergeTitle
    {
        /// <summary>
        /// 融合提醒 默认消息生产插件需要支持标题合计功能
        /// </summary>
        public Dictionary<string, string> DoIt(List<WarnMessageItem> warnItemList, List<string> sumItems)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            decimal d = 0;
            string key = string.Empty;
            foreach (var item in sumItems)
            {
                d = 0;
                // The field name is the text after the first dot, with braces removed and
                // upper-cased. For example, "{@entity[200].minrecamount}" becomes "MINRECAMOUNT".
                // A placeholder with no dot throws.
                key = item.Split('.')[1].Replace("}", "").ToUpperInvariant();
                foreach (var warnItem in warnItemList)
                {
                    // A null value adds zero to the total.
                    d += Convert.ToDecimal(warnItem.DataRow[key]);
                }

                // A repeated placeholder keeps the total from its first occurrence.
                if (!result.ContainsKey(item))
                {
                    // F2 gives two decimals, so 12.5 becomes "12.50".
                    result.Add(item, d.ToString("F2"));
                }
            }

            return result;
        }

        /// <summary>
        /// BOS-融合消息中心 处理一次性产生的的消息 消息的标题也要支持标题合计"{@entity[200].minrecamount}：#_Sum_#"
        /// </summary>
        public Dictionary<string, string> DoIt(List<WarnRowData> rows, List<string> sumItems)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            decimal d = 0;
            string key = string.Empty;
            object sumValue = null;
            foreach (var item in sumItems)
            {
                d = 0;
                key = item.Split('.')[1].Replace("}", "").ToUpperInvariant();
                foreach (var warnItem in rows)
                {
                    // A row without the field adds nothing to the total.
                    if (warnItem.TryGetValue(key, out sumValue))
                    {
                        d += Convert.ToDecimal(sumValue);
                    }
                }

                if (!result.ContainsKey(item))
                {
                    result.Add(item, d.ToString("F2"));
                }
            }

            return result;
        }
    }
}
