// Stand-in for the platform's Kingdee.BOS.BusinessEntity.UserManager.SyncRegUserResult: the cloud's answer on an upload of registered users (the users it refused).
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.BusinessEntity.UserManager
{
    public class SyncRegUserResult
    {
        public int errcode { get; set; }

        public string description_cn { get; set; }

        public List<SyncRegUseDetail> data { get; set; }
    }
}
