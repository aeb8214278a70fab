// Stand-in for the platform's Kingdee.BOS.BusinessEntity.YunZhiJia.Access.ERPEnvironmentInfo: the ERP environment reported to the mobile report service.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.BusinessEntity.YunZhiJia.Access
{
    public class ERPEnvironmentInfo
    {
        public string eid { get; set; }

        public string productName { get; set; }

        public string productVersion { get; set; }

        public string softwareCode { get; set; }
    }
}
