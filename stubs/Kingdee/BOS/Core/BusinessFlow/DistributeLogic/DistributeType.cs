// Stand-in for the platform's Kingdee.BOS.Core.BusinessFlow.DistributeLogic.DistributeType: how a write-back spreads an amount over several source rows: in order or by weight.
namespace Kingdee.BOS.Core.BusinessFlow.DistributeLogic
{
    public enum DistributeType
    {
        按顺序 = 0,
        按权重 = 1
    }
}
