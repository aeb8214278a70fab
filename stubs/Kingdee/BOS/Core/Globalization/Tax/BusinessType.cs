// Stand-in for the platform's Kingdee.BOS.Core.Globalization.Tax.BusinessType: the business a tax rule condition names.
namespace Kingdee.BOS.Core.Globalization.Tax
{
    public enum BusinessType
    {
        None = 0,
        PurchaseBySales = 1,
        Sales = 2
    }
}
