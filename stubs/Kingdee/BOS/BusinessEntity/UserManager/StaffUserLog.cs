// Stand-in for the platform's Kingdee.BOS.BusinessEntity.UserManager.StaffUserLog: one entry of the staff-to-user log.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.BusinessEntity.UserManager
{
    public class StaffUserLog
    {
        public long UserId { get; set; }

        public string Environment { get; set; }

        public bool IsSucess { get; set; }

        public string Description { get; set; }
    }
}
