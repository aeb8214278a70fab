// Stand-in for the platform's Kingdee.BOS.BusinessEntity.UserManager.SyncRegUseDetail: one registered user the cloud refused, and why.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.BusinessEntity.UserManager
{
    public class SyncRegUseDetail
    {
        public string name { get; set; }

        public string erp_account { get; set; }

        public string phone { get; set; }

        public string prod_group { get; set; }

        public string reason { get; set; }
    }
}
