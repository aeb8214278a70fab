// Stand-in for the platform's Kingdee.BOS.Core.Warn.PlugIn.Args.AfterInvoiceWarnConditionParseArgs: the condition-parsed event of a form data source.
using Kingdee.BOS.Core.SqlBuilder;

namespace Kingdee.BOS.Core.Warn.PlugIn.Args
{
    public class AfterInvoiceWarnConditionParseArgs : AfterWarnConditionParseArgs
    {
        public AfterInvoiceWarnConditionParseArgs(WarnCondition warnCondition) : base(warnCondition)
        {
        }

        public AfterInvoiceWarnConditionParseArgs(WarnCondition warnCondition, WarnSoultionData warnSoultionData, Context context)
            : base(warnCondition, warnSoultionData, context)
        {
        }

        public SqlBuilderParameter Para { get; set; }
    }
}
