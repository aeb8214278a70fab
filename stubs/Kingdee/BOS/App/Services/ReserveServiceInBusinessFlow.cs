// Stand-in for the reservation service of the business flow (Kingdee.BOS.Contracts.IReserveServiceInBusinessFlow): the stock
// application that keeps reservations is not loaded here, so there is no reservation to carry over or release.
namespace Kingdee.BOS.App.Services
{
    using Kingdee.BOS.Contracts;
    using Kingdee.BOS.Core.BusinessFlow.ReserveLogic;
    using Kingdee.BOS.Orm;

    public class ReserveServiceInBusinessFlow : IReserveServiceInBusinessFlow
    {
        public void OnConvertInBusinssFlow(Context ctx, BusinessFlowReserveArgs args, OperateOption option)
        {
        }

        public void OnReleaseInBusinssFlow(Context ctx, BusinessFlowReserveArgs args, OperateOption option)
        {
        }
    }
}
