// Stand-in for the platform's Kingdee.BOS.BusinessEntity.OAuth2.OAuthInfo: an issued OAuth2 token pair (T_SEC_LOGINOAUTHACCESSTOKEN).
using System;

namespace Kingdee.BOS.BusinessEntity.OAuth2
{
    public class OAuthInfo
    {
        public long userid { get; set; }

        public string accesstoken { get; set; }

        public DateTime expiresdate { get; set; }

        public string refreshtoken { get; set; }

        public DateTime lastrefreshdate { get; set; }

        public DateTime createdate { get; set; }
    }
}
