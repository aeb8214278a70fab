// Stand-in for the platform's Kingdee.BOS.BusinessEntity.CloudPlatform.OpenIdResult: the mobile chat platform open ids of users.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.BusinessEntity.CloudPlatform
{
    public class OpenIdResult
    {
        public OpenIdData data { get; set; }

        public class OpenIdData
        {
            // Open id by passport id.
            public Dictionary<string, string> open_id { get; set; }
        }
    }
}
