// Stand-in for the platform's Kingdee.BOS.BusinessEntity.YunZhiJia.Token: an access token of the mobile chat platform.
using System;

namespace Kingdee.BOS.BusinessEntity.YunZhiJia
{
    public class Token
    {
        public string accessToken { get; set; }

        public string refreshToken { get; set; }

        public int expireIn { get; set; }

        public DateTime expiredt { get; set; }
    }
}
