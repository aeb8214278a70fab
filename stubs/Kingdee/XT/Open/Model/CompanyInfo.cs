// Stand-in for the platform's Kingdee.XT.Open.Model.CompanyInfo: a team (company) of the mobile chat platform.
namespace Kingdee.XT.Open.Model
{
    public class CompanyInfo
    {
        public string eid { get; set; }

        public string companyName { get; set; }
    }
}
