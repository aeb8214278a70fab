// Stand-in for the platform's Kingdee.BOS.Mobile.DataEnties.MobileResponse: the outcome of a send to a mobile platform.
namespace Kingdee.BOS.Mobile.DataEnties
{
    public class MobileResponse
    {
        public long Errcode { get; set; }

        public string Errmsg { get; set; }
    }
}
