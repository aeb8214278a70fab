// Stand-in for the platform's Kingdee.BOS.QyWeiXin.Entities.Menu.ButtonGroup: a whole enterprise WeChat menu.
using System.Collections.Generic;

namespace Kingdee.BOS.QyWeiXin.Entities.Menu
{
    public class ButtonGroup
    {
        public ButtonGroup()
        {
            this.button = new List<BaseButton>();
        }

        public List<BaseButton> button { get; set; }
    }
}
