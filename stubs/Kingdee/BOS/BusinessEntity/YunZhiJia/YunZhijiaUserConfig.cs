// Stand-in for the platform's Kingdee.BOS.BusinessEntity.YunZhiJia.YunZhijiaUserConfig: what a user sync with the mobile platform may do.
namespace Kingdee.BOS.BusinessEntity.YunZhiJia
{
    public class YunZhijiaUserConfig
    {
        // Whether users may be added to the platform.
        public bool addUser { get; set; }

        // Whether users' enabled state may be changed there.
        public bool changeForbiddenUser { get; set; }
    }
}
