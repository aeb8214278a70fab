// Stand-in for the platform's Kingdee.BOS.Core.Globalization.Tax.Operator: how a tax rule condition compares its values.
namespace Kingdee.BOS.Core.Globalization.Tax
{
    public enum Operator
    {
        None = 0,
        Equal = 1,
        NotEqual = 2
    }
}
