// Stand-in for the platform's Kingdee.BOS.Core.Globalization.Tax.TaxRuleCondition: the conditions of a tax rule.
namespace Kingdee.BOS.Core.Globalization.Tax
{
    public class TaxRuleCondition
    {
        public BusinessType BusinessType { get; set; }

        public Operator BusinessTypeOperator { get; set; }

        public string BusinessTypeValue { get; set; }

        public ProductType ProductType { get; set; }

        public Operator ProductTypeOperator { get; set; }

        public string ProductTypeValue { get; set; }

        public TransactionType TransactionType { get; set; }

        public Operator TransactionTypeOperator { get; set; }

        public string TransactionTypeTypeValue { get; set; }
    }
}
