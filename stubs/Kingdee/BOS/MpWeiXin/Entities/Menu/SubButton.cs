// Stand-in for the platform's Kingdee.BOS.MpWeiXin.Entities.Menu.SubButton: a WeChat official account menu button holding sub-buttons.
using System.Collections.Generic;

namespace Kingdee.BOS.MpWeiXin.Entities.Menu
{
    public class SubButton : BaseButton
    {
        public SubButton()
        {
            this.sub_button = new List<BaseButton>();
        }

        public List<BaseButton> sub_button { get; set; }
    }
}
