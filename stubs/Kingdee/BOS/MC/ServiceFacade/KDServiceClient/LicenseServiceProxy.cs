// Stand-in for the platform's Kingdee.BOS.MC.ServiceFacade.KDServiceClient.LicenseServiceProxy: the client of the licence server, which no machine here runs; the licence check refuses.
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.BusinessEntity.Lic;

namespace Kingdee.BOS.MC.ServiceFacade.KDServiceClient
{
    public class LicenseServiceProxy
    {
        public string HostURL { get; set; }

        public ResultInfo<LicenseTypeInfo> GetLicenseType(string tenantId)
        {
            return new ResultInfo<LicenseTypeInfo>("The licence server is not reachable: " + this.HostURL, null, false);
        }
    }
}
