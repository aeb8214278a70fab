// Stand-in for the platform's Kingdee.BOS.Core.BusinessFlow.DistributeLogic.TopDownLogic: fills the rows in order, each up to its limit, until the amount is used up; a limit of the other sign takes nothing.
using System;

namespace Kingdee.BOS.Core.BusinessFlow.DistributeLogic
{
    public class TopDownLogic : AbstractDistributeLogic
    {
        public override void Distribute()
        {
            decimal remaining = this.Amount;
            foreach (DistributeRow row in this.DistributeRows)
            {
                decimal take = 0;
                if (remaining != 0 && Math.Sign(row.MaxDistributeAmount) == Math.Sign(remaining))
                {
                    take = Math.Abs(row.MaxDistributeAmount) < Math.Abs(remaining) ? row.MaxDistributeAmount : remaining;
                }
                row.RealDistributeAmount = take;
                remaining -= take;
            }
        }
    }
}
