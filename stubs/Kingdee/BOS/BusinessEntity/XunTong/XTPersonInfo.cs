// Stand-in for the platform's Kingdee.BOS.BusinessEntity.XunTong.XTPersonInfo: a mobile chat platform account with the business user it maps to.
namespace Kingdee.BOS.BusinessEntity.XunTong
{
    public class XTPersonInfo
    {
        public long UserId { get; set; }

        public string birthday { get; set; }

        public string contact { get; set; }

        public string department { get; set; }

        public string email { get; set; }

        public string gender { get; set; }

        public string isHidePhone { get; set; }

        public string jobNo { get; set; }

        public string jobTitle { get; set; }

        public string name { get; set; }

        public string openId { get; set; }

        public string orgUserType { get; set; }

        public string phone { get; set; }

        public string phones { get; set; }

        public string photoUrl { get; set; }

        public string regSource { get; set; }

        public string status { get; set; }
    }
}
