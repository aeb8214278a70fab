// Stand-in for the platform's Kingdee.BOS.Core.Metadata.StatusElement.MenuControlItem: a menu item that a status locks or hides.
namespace Kingdee.BOS.Core.Metadata.StatusElement
{
    public class MenuControlItem
    {
        public string MenuKey { get; set; }
    }
}
