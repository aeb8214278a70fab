// Stand-in for the platform's Kingdee.BOS.BusinessEntity.UserManager.ImportRegUserResult: the outcome of importing registered users.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.BusinessEntity.UserManager
{
    public class ImportRegUserResult
    {
        public int ErrorCode { get; set; }

        public string ErrorMsg { get; set; }

        public int ImportRegUserErrorCount { get; set; }

        public PostRegUserResult PostRegUserResult { get; set; }
    }
}
