// Stand-in for the platform's Kingdee.BOS.IBPM.Contracts.ServiceFactory: the process platform is not reachable here, so its
// services answer as the message centre's do when unreachable (nothing done, empty answers).
namespace Kingdee.BOS.IBPM.Contracts
{
    public static class ServiceFactory
    {
        public static T GetService<T>(Context ctx)
        {
            return Kingdee.BOS.MessageCenter.Contracts.ServiceFactory.GetService<T>(ctx);
        }
    }
}
