// Stand-in for the platform's Kingdee.BOS.BusinessEntity.MainConsole.MenuSettingStatusInfo: a user's show/hide setting of one menu.
namespace Kingdee.BOS.BusinessEntity.MainConsole
{
    public class MenuSettingStatusInfo
    {
        public string PKId { get; set; }

        public string Id { get; set; }

        public MenuSettingStatus SettingStatus { get; set; }

        public MenuLevelType MenuLevelType { get; set; }

        public string ParentId { get; set; }

        public bool EqualsSetting(MenuSettingStatusInfo other)
        {
            return other != null && this.Id == other.Id && this.MenuLevelType == other.MenuLevelType;
        }
    }
}
