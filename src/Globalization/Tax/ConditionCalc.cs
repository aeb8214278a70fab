using System;
using System.Linq;
using Kingdee.BOS.Core.Globalization.Tax;

namespace Kingdee.BOS.App.Core.Globalization.Tax
{
    /// <summary>
    /// Matches one tax rule's conditions against a bill row. The business type condition is checked
    /// against the partner (purchase from a supplier, sales to a customer); the product type
    /// condition's values against the material's tax category; the transaction type condition's
    /// values against the partner's tax category. PriorityValue is -1 when a condition fails, else
    /// the number of conditions the rule leaves open, so the most specific rule has the lowest value.
    /// </summary>
    public class ConditionCalc
    {
        public ConditionCalc(TaxRule rule, TaxRuleConditionParam param)
        {
            TaxRuleCondition condition = rule.TaxRuleCondition ?? new TaxRuleCondition();
            this.MatchBusinessType = condition.BusinessType == BusinessType.None
                || Compare(condition.BusinessTypeOperator, IsSameBusiness(condition.BusinessType, param.PartnerType));
            int open = 0;
            bool match = true;
            if (condition.ProductType == ProductType.None)
            {
                open++;
            }
            else
            {
                match &= Compare(condition.ProductTypeOperator, ContainsValue(condition.ProductTypeValue, param.TaxCategoryForMaterial));
            }
            if (condition.TransactionType == TransactionType.None)
            {
                open++;
            }
            else
            {
                match &= Compare(condition.TransactionTypeOperator, ContainsValue(condition.TransactionTypeTypeValue, param.TaxCategoryForSupplierOrCustomer));
            }
            if (condition.BusinessType == BusinessType.None)
            {
                open++;
            }
            this.PriorityValue = match ? open : -1;
        }

        public bool MatchBusinessType { get; private set; }

        public int PriorityValue { get; private set; }

        private static bool IsSameBusiness(BusinessType businessType, PartnerType partnerType)
        {
            return (businessType == BusinessType.PurchaseBySales && partnerType == PartnerType.Supplier)
                || (businessType == BusinessType.Sales && partnerType == PartnerType.Customer);
        }

        // An empty value list puts no limit on the value.
        private static bool ContainsValue(string values, string value)
        {
            if (string.IsNullOrWhiteSpace(values))
            {
                return true;
            }
            return values.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Any(v => string.Equals(v.Trim(), value, StringComparison.OrdinalIgnoreCase));
        }

        private static bool Compare(Operator op, bool equal)
        {
            return op == Operator.NotEqual ? !equal : equal;
        }
    }
}
