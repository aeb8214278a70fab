// Stand-in for the platform's Kingdee.BOS.BusinessEntity.YunZhiJia.Access.YunZhiJiaReportConnInfo: the connection of the mobile report service.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.BusinessEntity.YunZhiJia.Access
{
    public class YunZhiJiaReportConnInfo
    {
        public string AppId { get; set; }

        public string AppSecret { get; set; }

        public string AuthCode { get; set; }
    }
}
