// Stand-in for the platform's Kingdee.BOS.Contracts.IReserveServiceInBusinessFlow, a contract that no class of this library implements.
using Kingdee.BOS.Core.BusinessFlow.ReserveLogic;
using Kingdee.BOS.Orm;

namespace Kingdee.BOS.Contracts
{
    public interface IReserveServiceInBusinessFlow
    {
        void OnConvertInBusinssFlow(Context ctx, BusinessFlowReserveArgs args, OperateOption option);

        void OnReleaseInBusinssFlow(Context ctx, BusinessFlowReserveArgs args, OperateOption option);
    }
}
