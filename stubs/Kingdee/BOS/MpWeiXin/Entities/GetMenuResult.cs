// Stand-in for the platform's Kingdee.BOS.MpWeiXin.Entities.GetMenuResult: the menu currently published on a WeChat official account.
using Kingdee.BOS.MpWeiXin.Entities.Menu;

namespace Kingdee.BOS.MpWeiXin.Entities
{
    public class GetMenuResult
    {
        public ButtonGroup menu { get; set; }
    }
}
