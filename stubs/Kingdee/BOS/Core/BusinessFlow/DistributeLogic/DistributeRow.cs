// Stand-in for the platform's Kingdee.BOS.Core.BusinessFlow.DistributeLogic.DistributeRow: one row an amount is spread over: at most how much it may take, and what it got.
namespace Kingdee.BOS.Core.BusinessFlow.DistributeLogic
{
    public class DistributeRow
    {
        public decimal MaxDistributeAmount { get; set; }

        public decimal RealDistributeAmount { get; set; }
    }
}
