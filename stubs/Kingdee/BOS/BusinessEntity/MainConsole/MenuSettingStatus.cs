// Stand-in for the platform's Kingdee.BOS.BusinessEntity.MainConsole.MenuSettingStatus: whether a user shows or hides a menu (stored as its number in T_BAS_USERMENUSETTING.FSTATUS).
namespace Kingdee.BOS.BusinessEntity.MainConsole
{
    public enum MenuSettingStatus
    {
        Display = 0,
        Enabled = 1,
        Disable = 2
    }
}
