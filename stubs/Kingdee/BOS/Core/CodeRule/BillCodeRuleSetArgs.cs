// Stand-in for the platform's Kingdee.BOS.Core.CodeRule.BillCodeRuleSetArgs: what a numbering rule plug-in is given and hands back.
using System;
using Kingdee.BOS.Core.Metadata;

namespace Kingdee.BOS.Core.CodeRule
{
    public class BillCodeRuleSetArgs : EventArgs
    {
        public BillCodeRuleSetArgs(Context context)
        {
            this.Context = context;
        }

        public Context Context { get; private set; }

        public BusinessInfo Businessinfo { get; set; }

        public string RuleId { get; set; }

        // The value of the segments that key the serial.
        public string CodeByValue { get; set; }

        public decimal CurFlowNoValue { get; set; }

        public string FormattedValue { get; set; }

        public string BillNoTemplate { get; set; }

        public string BillNo { get; set; }
    }
}
