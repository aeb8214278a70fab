// Stand-in for the platform's Kingdee.BOS.BusinessEntity.YunZhiJia.Access.ERPAcctInfoEntity: an ERP account reported to the mobile report service.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.BusinessEntity.YunZhiJia.Access
{
    public class ERPAcctInfoEntity
    {
        public string id { get; set; }

        public string eid { get; set; }

        public string erpInfoId { get; set; }

        public string acctName { get; set; }

        public string acctNumber { get; set; }

        public string dbServer { get; set; }

        public string dbType { get; set; }

        public string dbVersion { get; set; }
    }
}
