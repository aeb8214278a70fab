// Stand-in for the platform's Kingdee.BOS.MpWeiXin.Entities.Menu.BaseButton: a button of a WeChat official account menu.
namespace Kingdee.BOS.MpWeiXin.Entities.Menu
{
    public class BaseButton
    {
        public string name { get; set; }
    }
}
