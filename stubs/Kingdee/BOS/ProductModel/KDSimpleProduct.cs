// Stand-in for the platform's Kingdee.BOS.ProductModel.KDSimpleProduct: the product registration of a data centre.
namespace Kingdee.BOS.ProductModel
{
    public class KDSimpleProduct
    {
        public string ProductRegNO { get; set; }
    }
}
