// Stand-in for the platform's Kingdee.BOS.Core.Globalization.Tax.TaxRuleConditionParam: the bill row a tax rule is looked up for.
namespace Kingdee.BOS.Core.Globalization.Tax
{
    public class TaxRuleConditionParam
    {
        public TaxType TaxType { get; set; }

        public string Bill { get; set; }

        public string BillType { get; set; }

        public int MainBusinessOrg { get; set; }

        public PartnerType PartnerType { get; set; }

        public string SupplierOrCustomer { get; set; }

        public string TaxCategoryForSupplierOrCustomer { get; set; }

        public string Material { get; set; }

        public string TaxCategoryForMaterial { get; set; }
    }
}
