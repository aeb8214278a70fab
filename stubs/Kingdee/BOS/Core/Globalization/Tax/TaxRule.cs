// Stand-in for the platform's Kingdee.BOS.Core.Globalization.Tax.TaxRule: a tax rule (BD_TAXRULE) as the tax service reads it.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Globalization.Tax
{
    public class TaxRule
    {
        public string Id { get; set; }

        public string DefaultTaxMixId { get; set; }

        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }

        public int UseOrg { get; set; }

        public TaxType TaxType { get; set; }

        public ResultFromType ResultFromType { get; set; }

        public List<string> TaxMixIds { get; set; }

        public TaxRuleCondition TaxRuleCondition { get; set; }
    }
}
