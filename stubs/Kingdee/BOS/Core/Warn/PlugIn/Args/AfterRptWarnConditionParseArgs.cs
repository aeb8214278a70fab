// Stand-in for the platform's Kingdee.BOS.Core.Warn.PlugIn.Args.AfterRptWarnConditionParseArgs: the condition-parsed event of a report data source.
using Kingdee.BOS.Core.Report;

namespace Kingdee.BOS.Core.Warn.PlugIn.Args
{
    public class AfterRptWarnConditionParseArgs : AfterWarnConditionParseArgs
    {
        public AfterRptWarnConditionParseArgs(WarnCondition warnCondition) : base(warnCondition)
        {
        }

        public AfterRptWarnConditionParseArgs(WarnCondition warnCondition, WarnSoultionData warnSoultionData, Context context)
            : base(warnCondition, warnSoultionData, context)
        {
        }

        public RptParams Para { get; set; }
    }
}
