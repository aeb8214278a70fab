// Stand-in for the platform's licence service (Kingdee.BOS.Contracts.ILicenseService): no licence server here, so it always refuses.
namespace Kingdee.BOS.App.Services
{
    using Kingdee.BOS.BusinessEntity;
    using Kingdee.BOS.BusinessEntity.Lic;
    using Kingdee.BOS.Contracts;

    public class LicenseService : ILicenseService
    {
        private const string Refusal = "No licence: the licence server is not reachable.";

        public string GetWatermarkLicText(Context ctx)
        {
            return string.Empty;
        }

        public ResultInfo<LicenseTypeInfo> GetLicenseType(Context ctx)
        {
            return new ResultInfo<LicenseTypeInfo>(Refusal);
        }
    }
}
