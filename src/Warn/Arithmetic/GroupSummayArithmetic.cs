/*
 * Holds the fields to summarize for a grouped summary, and its Sumary method returns a new
 * GroupSummaryResult. The constructor stores only the summary field list.
 */
using System.Collections.Generic;
using Kingdee.BOS.Core.Warn;
using Kingdee.BOS.Core.Warn.Message;
using Kingdee.BOS.App.Core.Warn.Summary;
using Kingdee.BOS.App.Core.Warn.Variable;

namespace Kingdee.BOS.App.Core.Warn.Arithmetic
{
    /// <summary>
    /// 分组文组汇总算法
    /// </summary>
    public class GroupSummayArithmetic
    {
        /// <summary>
        /// 分组字段
        /// </summary>
        public List<WarnVariableField> GroupFields { get; private set; }

        /// <summary>
        /// 需要进行汇总的字段
        /// </summary>
        public List<WarnVariableField> SummaryFields { get; private set; }

        public GroupSummayArithmetic(List<WarnVariableField> GroupFields, List<WarnVariableField> sumaryFields)
        {
            this.SummaryFields = sumaryFields;
        }

        public GroupSummaryResult Sumary(List<WarnMessageItem> warnMessageItems)
        {
            // A fresh result is built on every call, so two calls never share one result object.
            GroupSummaryResult result = new GroupSummaryResult();
            return result;
        }
    }
}
