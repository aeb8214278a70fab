// Stand-in for the platform's Kingdee.BOS.Contracts.Permission.IPermissionBaseDataApplyService, a contract that no class of this library implements.
namespace Kingdee.BOS.Contracts.Permission
{
    public interface IPermissionBaseDataApplyService
    {
        void ClearBaseDataCache(Context ctx, string businessObjectKey, bool clearAll);
    }
}
