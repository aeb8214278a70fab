// Stand-in for the platform's Kingdee.BOS.Contracts.Permission.IPermissionParameteService: no permission parameter is set here,
// so each setting is the default one (nothing turned on).
namespace Kingdee.BOS.App.Services
{
    using Kingdee.BOS.Contracts.Permission;
    using Kingdee.BOS.Core.Objects.Permission.Objects;

    public class PermissionParameteService : IPermissionParameteService
    {
        public PermissionDataRuleSetting GetPermissionDataRuleSetting(Context ctx)
        {
            return new PermissionDataRuleSetting();
        }

        public SysAdminPermissionParameterSetting GetSysAdminParameterSetting(Context ctx)
        {
            return new SysAdminPermissionParameterSetting();
        }
    }
}
