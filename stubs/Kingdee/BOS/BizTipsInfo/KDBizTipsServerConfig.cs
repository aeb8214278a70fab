// Stand-in for the platform's Kingdee.BOS.BizTipsInfo.KDBizTipsServerConfig: this server's business tips settings; none are configured
// here, so it is no tips centre and keeps the default age for unused tips.
namespace Kingdee.BOS.BizTipsInfo
{
    public class KDBizTipsServerConfig
    {
        public bool IsCenter { get; set; }

        // Days after which unhit tips are removed; 0 leaves the service's default.
        public int ObsoleteDays { get; set; }

        public static KDBizTipsServerConfig GetServerConfig()
        {
            return new KDBizTipsServerConfig();
        }
    }
}
