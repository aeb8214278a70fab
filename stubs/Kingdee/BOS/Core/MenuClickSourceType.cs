// Stand-in for the platform's Kingdee.BOS.Core.MenuClickSourceType: where a menu click came from; its number is stored in FSOURCETYPE of the click log.
namespace Kingdee.BOS.Core
{
    public enum MenuClickSourceType
    {
    }
}
