// Stand-in for the platform's light-app (mobile chat platform) part of Kingdee.BOS.Context.
namespace Kingdee.BOS
{
    public class LightAppContext
    {
        public string openid { get; set; }

        public string eid { get; set; }

        public string[] CloudContacts { get; set; }
    }
}
