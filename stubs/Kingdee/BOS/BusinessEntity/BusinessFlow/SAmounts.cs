// Stand-in for the platform's Kingdee.BOS.BusinessEntity.BusinessFlow.SAmounts: the amounts of a link row.
using System.Collections.ObjectModel;

namespace Kingdee.BOS.BusinessEntity.BusinessFlow
{
    public class SAmounts : Collection<SAmount>
    {
    }
}
