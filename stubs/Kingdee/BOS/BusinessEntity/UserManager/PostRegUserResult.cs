// Stand-in for the platform's Kingdee.BOS.BusinessEntity.UserManager.PostRegUserResult: the outcome of uploading registered users.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.BusinessEntity.UserManager
{
    public class PostRegUserResult
    {
        public int ErrorCode { get; set; }

        public string ErrorMsg { get; set; }

        public int PostRegUserErrorCount { get; set; }
    }
}
