// Stand-in for the platform's Kingdee.BOS.Core.Objects.Permission.Objects.SysAdminPermissionParameterSetting: the system administrator's permission parameters.
namespace Kingdee.BOS.Core.Objects.Permission.Objects
{
    public class SysAdminPermissionParameterSetting
    {
        public bool IsEnableSubAdminPermission { get; set; }
    }
}
