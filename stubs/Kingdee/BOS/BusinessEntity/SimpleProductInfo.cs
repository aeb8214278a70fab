// Stand-in for the platform's Kingdee.BOS.BusinessEntity.SimpleProductInfo: the product registration of a data centre.
namespace Kingdee.BOS.BusinessEntity
{
    public class SimpleProductInfo
    {
        public string ProductRegNO { get; set; }
    }
}
