// Stand-in for the platform's Kingdee.BOS.Core.YunZhiJia.KDProductAccessToken: asks the cloud space service for a user's access token; no machine here reaches it.
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.BusinessEntity.CloudPlatform;

namespace Kingdee.BOS.Core.YunZhiJia
{
    public static class KDProductAccessToken
    {
        public static ResultInfo<UserAccessToken> GetAccesstoken(string prodInstCode, string uid)
        {
            return new ResultInfo<UserAccessToken>("cloud space service unreachable", null, false);
        }
    }
}
