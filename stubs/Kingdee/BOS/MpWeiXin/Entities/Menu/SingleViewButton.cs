// Stand-in for the platform's Kingdee.BOS.MpWeiXin.Entities.Menu.SingleViewButton: a WeChat official account menu button that opens a url.
namespace Kingdee.BOS.MpWeiXin.Entities.Menu
{
    public class SingleViewButton : BaseButton
    {
        public string type
        {
            get { return "view"; }
        }

        public string url { get; set; }
    }
}
