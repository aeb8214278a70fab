/*
 * Runs two optional stages over a batch of warn messages: grouping, then summarising each group.
 * With a grouping arithmetic, each group it returns becomes one GroupSummaryResult; without one,
 * the whole batch becomes a single ungrouped result. In both cases a summary is computed only when
 * a summary arithmetic is set, otherwise SummaryResult stays null.
 */
using Kingdee.BOS.App.Core.Warn.Arithmetic;
using Kingdee.BOS.App.Core.Warn.Parser;
using Kingdee.BOS.Core.Warn.Message;
using System.Collections.Generic;

namespace Kingdee.BOS.App.Core.Warn.Summary
{
    /// <summary>
    /// 预警消息分组汇总
    /// </summary>
   public class WarnMessageGroupSummary
    {
        public GroupingArithmetic GroupingArithmetic { get; set; }

        public SummaryArithmetic SummaryArithmetic { get; set; }


        public WarnMessageGroupSummary(GroupingArithmetic groupingArithmetic, SummaryArithmetic summaryArithmetic)
        {
            GroupingArithmetic = groupingArithmetic;
            SummaryArithmetic = summaryArithmetic;
        }

        /// <summary>
        /// 执行预警消息分组及汇总
        /// </summary>
        /// <param name="warnMessageItems"></param>
        /// <returns></returns>
        public WarnMessageSummaryResult ExcuteSummary(List<WarnMessageItem> warnMessageItems)
        {
            WarnMessageSummaryResult result = new WarnMessageSummaryResult();
            if (GroupingArithmetic != null)
            {
                var res = GroupingArithmetic.Group(warnMessageItems, false, false);
                foreach (var item in res)
                {
                    // The group collections are the grouping item's own objects, replacing the
                    // empty ones made by the GroupSummaryResult constructor.
                    GroupSummaryResult summaryResult = new GroupSummaryResult() { GroupFields = item.GroupVariableFields ,GroupFieldValues=item.GroupFieldValues,WarMessageItems=item.WarnMsgItems};
                    if (this.SummaryArithmetic != null)
                    {
                        // Each group is summarised over its own messages only, so counts and sums
                        // are per group.
                        summaryResult.SummaryResult = SummaryArithmetic.Sumary(item.WarnMsgItems);
                    }
                    result.Add(summaryResult);
                }
            }
            else
            {
                // The ungrouped result keeps empty group fields and values, so its key/value
                // output holds only summary fields.
                var summaryResult = new GroupSummaryResult() {WarMessageItems=warnMessageItems };
                if (this.SummaryArithmetic != null)
                {
                     summaryResult.SummaryResult = SummaryArithmetic.Sumary(warnMessageItems);
                }
                result.Add(summaryResult);
            }
                return result;
        }
    }
}
