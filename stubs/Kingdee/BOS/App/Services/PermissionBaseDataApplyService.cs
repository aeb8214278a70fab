// Stand-in for the platform's Kingdee.BOS.Contracts.Permission.IPermissionBaseDataApplyService: the permission engine here keeps
// no base-data cache, so there is nothing to clear.
namespace Kingdee.BOS.App.Services
{
    using Kingdee.BOS.Contracts.Permission;

    public class PermissionBaseDataApplyService : IPermissionBaseDataApplyService
    {
        public void ClearBaseDataCache(Context ctx, string businessObjectKey, bool clearAll)
        {
        }
    }
}
