// Stand-in for the platform's Kingdee.BOS.Core.Globalization.Tax.ResultFromType: where a tax rule takes its default from.
namespace Kingdee.BOS.Core.Globalization.Tax
{
    public enum ResultFromType
    {
        rule = 0,
        material = 1,
        supplier = 2,
        customer = 3,
        expense = 4
    }
}
