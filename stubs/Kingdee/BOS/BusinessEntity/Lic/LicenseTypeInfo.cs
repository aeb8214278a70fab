// Stand-in for the platform's Kingdee.BOS.BusinessEntity.Lic.LicenseTypeInfo: the licence kind the licence server reports.
namespace Kingdee.BOS.BusinessEntity.Lic
{
    public class LicenseTypeInfo
    {
        public Kingdee.BOS.Licence.LicenseType LicenseType { get; set; }
    }
}
