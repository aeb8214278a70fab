// Stand-in for the platform's Kingdee.BOS.Core.Objects.BillCodeRule.BillCodeMaxNo: the highest number of a bill number rule's counter, found in the bills and stored.
namespace Kingdee.BOS.Core.Objects.BillCodeRule
{
    public class BillCodeMaxNo
    {
        public string RuleId { get; set; }

        // The counter's grouping value.
        public string CodeByValue { get; set; }

        public int CodeId { get; set; }

        public decimal UpdatedMaxNo { get; set; }

        public decimal CurrentMaxNo { get; set; }
    }
}
