// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FieldElement.AmountDisplayField: a field that only shows an amount worked out from others.
namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public class AmountDisplayField : Field
    {
    }
}
