// Stand-in for the platform's Kingdee.BOS.Core.CloudPlat.BrandResourceHelper: the brand texts of the product; none are held here.
namespace Kingdee.BOS.Core.CloudPlat
{
    public static class BrandResourceHelper
    {
        // The SMS signature used when none is configured.
        public static string GetCloudSmsDefaultSignName()
        {
            return string.Empty;
        }
    }
}
