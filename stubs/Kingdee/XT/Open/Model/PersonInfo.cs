// Stand-in for the platform's Kingdee.XT.Open.Model.PersonInfo: an account of the mobile chat platform.
namespace Kingdee.XT.Open.Model
{
    public class PersonInfo
    {
        public long UserId { get; set; }

        public string openId { get; set; }

        public string name { get; set; }

        public string phone { get; set; }

        public string email { get; set; }

        public string department { get; set; }

        public string jobTitle { get; set; }

        public string photoUrl { get; set; }

        public string regSource { get; set; }

        public string status { get; set; }

        public string birthday { get; set; }

        public string contact { get; set; }

        public string gender { get; set; }

        public string isHidePhone { get; set; }

        public string jobNo { get; set; }

        public string orgUserType { get; set; }

        public string phones { get; set; }
    }
}
