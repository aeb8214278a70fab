// Stand-in for the platform's Kingdee.BOS.BusinessEntity.UserContactInfo: a user's phone and mail address.
namespace Kingdee.BOS.BusinessEntity
{
    public class UserContactInfo
    {
        public long UserId { get; set; }

        public string UserName { get; set; }

        public string Phone { get; set; }

        public string Email { get; set; }
    }
}
