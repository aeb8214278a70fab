// Stand-in for the platform's Kingdee.BOS.BusinessEntity.ThirdSystem.ThirdSysUserInfo: a user mapped to a third-party platform.
namespace Kingdee.BOS.BusinessEntity.ThirdSystem
{
    public class ThirdSysUserInfo
    {
        public long userId { get; set; }

        public string qr_code { get; set; }

        public string avatar { get; set; }

        public string unitId { get; set; }

        public string gender { get; set; }

        public string deptCode { get; set; }

        public string userEmail { get; set; }

        public string mobileNumber { get; set; }

        public string userNameCn { get; set; }

        public string userNameEn { get; set; }

        public string eid { get; set; }

        public string openId { get; set; }

        public string entryrole { get; set; }

        public string Status { get; set; }
    }
}
