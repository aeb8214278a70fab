// Stand-in for the platform's Kingdee.BOS.QyWeiXin.Entities.Menu.SubButton: a enterprise WeChat menu button holding sub-buttons.
using System.Collections.Generic;

namespace Kingdee.BOS.QyWeiXin.Entities.Menu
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
