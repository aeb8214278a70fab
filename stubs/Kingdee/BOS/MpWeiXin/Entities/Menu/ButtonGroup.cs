// Stand-in for the platform's Kingdee.BOS.MpWeiXin.Entities.Menu.ButtonGroup: a whole WeChat official account menu.
using System.Collections.Generic;

namespace Kingdee.BOS.MpWeiXin.Entities.Menu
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
