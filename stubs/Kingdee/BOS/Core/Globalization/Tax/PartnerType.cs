// Stand-in for the platform's Kingdee.BOS.Core.Globalization.Tax.PartnerType: whether the bill's partner is a supplier or a customer.
namespace Kingdee.BOS.Core.Globalization.Tax
{
    public enum PartnerType
    {
        None = 0,
        Supplier = 1,
        Customer = 2
    }
}
