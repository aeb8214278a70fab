// Stand-in for the platform's Kingdee.BOS.BusinessEntity.XunTong.CompanyInfo: a mobile chat platform team that a user administers.
namespace Kingdee.BOS.BusinessEntity.XunTong
{
    public class CompanyInfo
    {
        public string eid { get; set; }

        public string companyName { get; set; }
    }
}
