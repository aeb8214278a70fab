/*
 * Ordered list of per-group summary results returned by one grouping and summary run; it adds no
 * members beyond List.
 */
using Kingdee.BOS.App.Core.Warn.Parser;
using Kingdee.BOS.Core.Warn;
using Kingdee.BOS.Core.Warn.Message;
using Kingdee.BOS.JSON;
using System.Collections.Generic;

namespace Kingdee.BOS.App.Core.Warn.Summary
{
    /// <summary>
    /// 预警消息分组及统计结果
    /// </summary>
    public class WarnMessageSummaryResult : List<GroupSummaryResult>
    {
        public WarnMessageSummaryResult()
        {
        }
    }
}
