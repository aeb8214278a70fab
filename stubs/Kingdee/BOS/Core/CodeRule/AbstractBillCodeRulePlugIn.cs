// Stand-in for the platform's Kingdee.BOS.Core.CodeRule.AbstractBillCodeRulePlugIn: the base of numbering rule plug-ins; by default the serial is padded with zeros to the rule's length and nothing is repaired.
using System.Globalization;

namespace Kingdee.BOS.Core.CodeRule
{
    public abstract class AbstractBillCodeRulePlugIn
    {
        // The serial's length stored for the rule (0 when none is).
        public int FlowLength { get; set; }

        public virtual void GetFormattedSeqValue(BillCodeRuleSetArgs args)
        {
            args.FormattedValue = args.CurFlowNoValue.ToString("0", CultureInfo.InvariantCulture).PadLeft(this.FlowLength, '0');
        }

        // The serial part of a bill number; null leaves it to the rule's own pattern.
        public virtual string GetOriginalValueByRegExp(BillCodeRuleSetArgs args)
        {
            return null;
        }

        public virtual string GetAutoRepairBillNo(BillCodeRuleSetArgs args)
        {
            return string.Empty;
        }

        public virtual string GetManualRepairBillNo(BillCodeRuleSetArgs args)
        {
            return string.Empty;
        }
    }
}
