// Stand-in for the platform's Kingdee.BOS.BusinessEntity.Warn.MailInfo: a user's mail address.
namespace Kingdee.BOS.BusinessEntity.Warn
{
    public class MailInfo
    {
        public MailInfo(long userId, string userEMail, string userName)
        {
            this.UserID = userId;
            this.UserName = userName;
            this.UserEMail = userEMail;
        }

        public long UserID { get; set; }

        public string UserName { get; set; }

        public string UserEMail { get; set; }
    }
}
