// Stand-in for the platform's Kingdee.BOS.BusinessEntity.UserManager.UserPassportInfo: the cloud passport of a user and its access token.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.BusinessEntity.UserManager
{
    public class UserPassportInfo
    {
        public long UserID { get; set; }

        public string PassportID { get; set; }

        public string AccessToken { get; set; }

        public int ExpireIn { get; set; }

        public DateTime ModifiedDate { get; set; }
    }
}
