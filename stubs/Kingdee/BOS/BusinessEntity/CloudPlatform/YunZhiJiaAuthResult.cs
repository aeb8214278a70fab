// Stand-in for the platform's Kingdee.BOS.BusinessEntity.CloudPlatform.YunZhiJiaAuthResult: the mobile chat platform's answer to an authentication.
namespace Kingdee.BOS.BusinessEntity.CloudPlatform
{
    public class YunZhiJiaAuthResult
    {
        public UserAccessToken data { get; set; }
    }
}
