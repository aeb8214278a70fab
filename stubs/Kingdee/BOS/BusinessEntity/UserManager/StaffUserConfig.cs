// Stand-in for the platform's Kingdee.BOS.BusinessEntity.UserManager.StaffUserConfig: which changes of staff are carried over to users.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.BusinessEntity.UserManager
{
    public class StaffUserConfig
    {
        public bool addUser { get; set; }

        public bool updateUser { get; set; }

        public bool forbiddenUser { get; set; }

        public bool unForbiddenUser { get; set; }
    }
}
