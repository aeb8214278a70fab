// Stand-in for the platform's Kingdee.BOS.BusinessEntity.YunZhiJia.UserMapInfo: a user as the mobile (chat) platform mapping sees it.
namespace Kingdee.BOS.BusinessEntity.YunZhiJia
{
    public class UserMapInfo
    {
        public long UserId { get; set; }

        public string UserName { get; set; }

        public string Phone { get; set; }

        public string email { get; set; }

        public string status { get; set; }

        // The user's id on the mobile platform.
        public string OpenId { get; set; }

        public string PhotoUrl { get; set; }

        public string UserType { get; set; }
    }
}
