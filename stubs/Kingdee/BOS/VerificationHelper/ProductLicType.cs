// Stand-in for the platform's Kingdee.BOS.VerificationHelper.ProductLicType: the kind of licence a product runs under; None when no licence was granted.
namespace Kingdee.BOS.VerificationHelper
{
    public enum ProductLicType
    {
        None = 0,
        Cloud = 1,
        Project = 2
    }
}
