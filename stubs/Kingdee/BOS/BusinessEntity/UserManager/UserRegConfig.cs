// Stand-in for the platform's Kingdee.BOS.BusinessEntity.UserManager.UserRegConfig: the settings of registering users.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.BusinessEntity.UserManager
{
    public class UserRegConfig
    {
        public bool IsAutoRegUser { get; set; }

        public bool IsAutoSyncRegUser { get; set; }

        public bool IsAutoSyncYZJUser { get; set; }

        public bool IsAddNewRegUser { get; set; }

        public bool IsRegForbiddenUser { get; set; }

        public bool IsSyncUserAmount { get; set; }
    }
}
