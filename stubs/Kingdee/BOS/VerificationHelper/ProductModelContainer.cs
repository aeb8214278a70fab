// Stand-in for the platform's Kingdee.BOS.VerificationHelper.ProductModelContainer: holds the product model read
// from the licence. No licence is installed here, so the model is the unlicensed one and syncing finds nothing new.
using Kingdee.BOS.ProductModel;

namespace Kingdee.BOS.VerificationHelper
{
    public class ProductModelContainer
    {
        public KDProduct KDProduct { get; private set; } = new KDProduct();

        // The users logged out because of the licence, for the licence site to learn of.
        public System.Collections.Generic.List<LoggedOnUserInfo> LogoutUsers { get; } = new System.Collections.Generic.List<LoggedOnUserInfo>();

        // Reloads the product model from the licence cloud; it is not reachable, so nothing is loaded.
        public Kingdee.BOS.BusinessEntity.ResultInfo SyncKDProductByKDCloud(Context ctx)
        {
            return new Kingdee.BOS.BusinessEntity.ResultInfo("The licence cloud is not reachable.", false);
        }

        public void SyncKDProduct(Context ctx)
        {
        }

        // The customer name the licence is issued to: no licence, no name.
        public string GetProductCustomName(Context ctx)
        {
            return null;
        }
    }
}
