// Stand-in for the platform's Kingdee.BOS.Core.Globalization.Tax.TaxType: whether a tax rule gives a tax rate or a tax combination.
namespace Kingdee.BOS.Core.Globalization.Tax
{
    public enum TaxType
    {
        TaxRate = 1,
        TaxMex = 2,
        TaxCombination = 2
    }
}
