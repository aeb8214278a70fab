// Stand-in for the platform's Kingdee.BOS.BusinessEntity.ProductInstanceInfo: a product instance as the licence cloud describes it.
namespace Kingdee.BOS.BusinessEntity
{
    public class ProductInstanceInfo
    {
        public ProductInstanceData data { get; set; }

        public class ProductInstanceData
        {
            // The tenant (enterprise) the instance belongs to.
            public string tid { get; set; }
        }
    }
}
