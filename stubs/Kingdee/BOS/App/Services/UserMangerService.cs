// Stand-in for the management centre's user manager (Kingdee.BOS.Contracts.ManagementCenter.IUserMangerService): the management
// centre, which keeps the sessions, is not reachable here, so no user is known to be online.
namespace Kingdee.BOS.App.Services
{
    using System.Collections.Generic;
    using Kingdee.BOS.Contracts.ManagementCenter;
    using Kingdee.BOS.ProductModel;

    public class UserMangerService : IUserMangerService
    {
        public List<LoggedOnUserInfo> GetOnlineUsers(Context ctx, string filter)
        {
            return new List<LoggedOnUserInfo>();
        }

        public Dictionary<long, List<LoggedOnUserInfo>> GetOnlineUsersByIds(Context ctx, List<long> userIds)
        {
            return new Dictionary<long, List<LoggedOnUserInfo>>();
        }
    }
}
