// Stand-in for the platform's Kingdee.BOS.BusinessEntity.YunZhiJia.Access.LicOccupyParm: the light-app licence occupation query.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.BusinessEntity.YunZhiJia.Access
{
    public class LicOccupyParm
    {
        public bool IsDefault { get; set; }

        public long UserId { get; set; }

        public string accessToken { get; set; }

        public string eid { get; set; }

        public string openId { get; set; }

        public string phone { get; set; }

        public string userName { get; set; }
    }
}
