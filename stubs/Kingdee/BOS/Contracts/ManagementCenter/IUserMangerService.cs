// Stand-in for the platform's Kingdee.BOS.Contracts.ManagementCenter.IUserMangerService, a contract that no class of this library implements.
namespace Kingdee.BOS.Contracts.ManagementCenter
{
    public interface IUserMangerService
    {
        System.Collections.Generic.List<Kingdee.BOS.ProductModel.LoggedOnUserInfo> GetOnlineUsers(Context ctx, string filter);

        System.Collections.Generic.Dictionary<long, System.Collections.Generic.List<Kingdee.BOS.ProductModel.LoggedOnUserInfo>> GetOnlineUsersByIds(Context ctx, System.Collections.Generic.List<long> userIds);
    }
}
