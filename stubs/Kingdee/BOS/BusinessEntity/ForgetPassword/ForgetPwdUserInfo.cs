// Stand-in for the platform's Kingdee.BOS.BusinessEntity.ForgetPassword.ForgetPwdUserInfo: a user who asked to reset a forgotten password.
namespace Kingdee.BOS.BusinessEntity.ForgetPassword
{
    public class ForgetPwdUserInfo
    {
        public string Guid { get; set; }

        public string Dbid { get; set; }

        public int UserID { get; set; }

        public string UserName { get; set; }

        public string PhoneNumber { get; set; }

        public string MailAddress { get; set; }
    }
}
