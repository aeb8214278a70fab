// Stand-in for the platform's Kingdee.BOS.BusinessEntity.ForgetPassword.TokenInfo: a code sent by phone or mail to reset a password, and how long it holds.
using System;

namespace Kingdee.BOS.BusinessEntity.ForgetPassword
{
    public class TokenInfo
    {
        public string Token { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        public string phoneNumber { get; set; }

        public string mailAddress { get; set; }
    }
}
