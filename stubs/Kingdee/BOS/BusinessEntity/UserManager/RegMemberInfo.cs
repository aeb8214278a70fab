// Stand-in for the platform's Kingdee.BOS.BusinessEntity.UserManager.RegMemberInfo: a registered user as the cloud's member list takes it.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.BusinessEntity.UserManager
{
    public class RegMemberInfo
    {
        public string mid { get; set; }

        public string name { get; set; }

        public string erp_account { get; set; }

        public string phone { get; set; }

        public string email { get; set; }

        public string prod_group { get; set; }
    }
}
