// Stand-in for the platform's Kingdee.BOS.BusinessEntity.MainConsole.MenuLevelType: the level of a menu a user setting applies to (stored in FLEVEL).
namespace Kingdee.BOS.BusinessEntity.MainConsole
{
    public enum MenuLevelType
    {
        Sub = 1
    }
}
