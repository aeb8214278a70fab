// Stand-in for the platform's Kingdee.BOS.Core.Globalization.Tax.TransactionType: the kind of trade a tax rule condition names.
namespace Kingdee.BOS.Core.Globalization.Tax
{
    public enum TransactionType
    {
        None = 0,
        Domestic = 1,
        Import = 2,
        Export = 3,
        CrossBorder = 4
    }
}
