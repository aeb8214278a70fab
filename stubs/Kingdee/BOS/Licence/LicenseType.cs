// Stand-in for the platform's Kingdee.BOS.Licence.LicenseType: the kind of licence a tenant holds.
namespace Kingdee.BOS.Licence
{
    public enum LicenseType
    {
        VisibleEnterpriseTrial,
        VisibleECTrial
    }
}
