// Stand-in for the platform's Kingdee.BOS.BusinessEntity.YunZhiJia.AppSecret: an app id with its secret on the mobile chat platform.
namespace Kingdee.BOS.BusinessEntity.YunZhiJia
{
    public class AppSecret
    {
        public string appId { get; set; }

        public string appSecret { get; set; }
    }
}
