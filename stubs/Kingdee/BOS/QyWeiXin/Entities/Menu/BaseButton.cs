// Stand-in for the platform's Kingdee.BOS.QyWeiXin.Entities.Menu.BaseButton: a button of a enterprise WeChat menu.
namespace Kingdee.BOS.QyWeiXin.Entities.Menu
{
    public class BaseButton
    {
        public string name { get; set; }
    }
}
