// Stand-in for the platform's Kingdee.BOS.Contracts.IThirdPartySystemService, a service contract of this library.
namespace Kingdee.BOS.Contracts
{
    public interface IThirdPartySystemService
    {
        Kingdee.BOS.BusinessEntity.ThirdSystem.MobileManagerUrl GetManagerUrl(Context ctx);
        Kingdee.BOS.BusinessEntity.ThirdSystem.MobileStandardsIntegrationConfig GetMobileStandardsIntegrationConfig(Context ctx);
    }
}
