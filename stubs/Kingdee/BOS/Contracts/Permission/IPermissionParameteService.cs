// Stand-in for the platform's Kingdee.BOS.Contracts.Permission.IPermissionParameteService, a contract that no class of this library implements.
namespace Kingdee.BOS.Contracts.Permission
{
    public interface IPermissionParameteService
    {
        Core.Objects.Permission.Objects.PermissionDataRuleSetting GetPermissionDataRuleSetting(Context ctx);

        Core.Objects.Permission.Objects.SysAdminPermissionParameterSetting GetSysAdminParameterSetting(Context ctx);
    }
}
