// Stand-in for the platform's Kingdee.BOS.BusinessEntity.UserManager.UserPersonalInfo: the name and picture of the current user.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.BusinessEntity.UserManager
{
    public class UserPersonalInfo
    {
        public long UserId { get; set; }

        public string UserName { get; set; }

        public string HeadImg { get; set; }
    }
}
