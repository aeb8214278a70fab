// Stand-in for the platform's Kingdee.BOS.Core.Globalization.Tax.TaxRuleResult: the tax rule found for a bill row.
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Globalization.Tax
{
    public class TaxRuleResult
    {
        public bool IsFind { get; set; }

        public string DefaultMixId { get; set; }

        public List<string> TaxMixIds { get; set; }

        public ResultFromType ResultFromType { get; set; }

        public object DefaultValue { get; set; }
    }
}
