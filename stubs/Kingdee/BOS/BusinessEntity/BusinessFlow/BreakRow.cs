// Stand-in for the platform's Kingdee.BOS.BusinessEntity.BusinessFlow.BreakRow: one link to break: the source row and bill, the target row and bill.
namespace Kingdee.BOS.BusinessEntity.BusinessFlow
{
    public class BreakRow
    {
        public long SId { get; set; }

        public long SBillId { get; set; }

        public long TId { get; set; }

        public long TBillId { get; set; }
    }
}
