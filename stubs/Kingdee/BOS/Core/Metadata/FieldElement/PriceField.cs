// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FieldElement.PriceField: a price field.
namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public class PriceField : DecimalField
    {
    }
}
