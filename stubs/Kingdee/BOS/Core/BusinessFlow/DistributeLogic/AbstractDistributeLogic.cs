// Stand-in for the platform's Kingdee.BOS.Core.BusinessFlow.DistributeLogic.AbstractDistributeLogic: the amount and rows a distribution works on.
using System.Collections.Generic;

namespace Kingdee.BOS.Core.BusinessFlow.DistributeLogic
{
    public abstract class AbstractDistributeLogic : IDistributeLogic
    {
        public decimal Amount { get; set; }

        public List<DistributeRow> DistributeRows { get; set; } = new List<DistributeRow>();

        public abstract void Distribute();
    }
}
