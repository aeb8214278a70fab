// Stand-in for the platform's Kingdee.BOS.Core.BusinessFlow.DistributeLogic.IDistributeLogic: spreads an amount over rows.
using System.Collections.Generic;

namespace Kingdee.BOS.Core.BusinessFlow.DistributeLogic
{
    public interface IDistributeLogic
    {
        decimal Amount { get; set; }

        List<DistributeRow> DistributeRows { get; set; }

        void Distribute();
    }
}
