// Stand-in for the platform's Kingdee.BOS.QyWeiXin.Entities.Menu.SingleViewButton: a enterprise WeChat menu button that opens a url.
namespace Kingdee.BOS.QyWeiXin.Entities.Menu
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
