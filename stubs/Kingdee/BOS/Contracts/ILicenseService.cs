// Stand-in for the platform's Kingdee.BOS.Contracts.ILicenseService, a contract that no class of this library implements.
namespace Kingdee.BOS.Contracts
{
    public interface ILicenseService
    {
        string GetWatermarkLicText(Context ctx);

        Kingdee.BOS.BusinessEntity.ResultInfo<Kingdee.BOS.BusinessEntity.Lic.LicenseTypeInfo> GetLicenseType(Context ctx);
    }
}
