// Stand-in for the platform's Kingdee.BOS.Core.Globalization.Tax.ProductType: the kind of product a tax rule condition names.
namespace Kingdee.BOS.Core.Globalization.Tax
{
    public enum ProductType
    {
        None = 0,
        Material = 1,
        Expense = 2
    }
}
