// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FieldElement.AmountField: an amount field.
namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public class AmountField : DecimalField
    {
    }
}
