// Stand-in for the platform's Kingdee.BOS.BusinessEntity.Mobile.VendorChecked: the SMS providers (FVendorGroup: 0 the cloud SMS service, 1 WeiNaDuo).
namespace Kingdee.BOS.BusinessEntity.Mobile
{
    public enum VendorChecked
    {
        KingdeeCloud = 0,
        WeiNaDuo = 1
    }
}
