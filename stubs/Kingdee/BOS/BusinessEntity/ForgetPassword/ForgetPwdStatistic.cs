// Stand-in for the platform's Kingdee.BOS.BusinessEntity.ForgetPassword.ForgetPwdStatistic: one password reset, counted.
using System;

namespace Kingdee.BOS.BusinessEntity.ForgetPassword
{
    public class ForgetPwdStatistic
    {
        public long UserID { get; set; }

        public ClientType ClientType { get; set; }

        public string SendMethor { get; set; }

        public string IsResetPwd { get; set; }

        public DateTime STCTime { get; set; }
    }
}
