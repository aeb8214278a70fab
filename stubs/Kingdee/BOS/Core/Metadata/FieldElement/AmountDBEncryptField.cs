// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FieldElement.AmountDBEncryptField: an amount field stored encrypted.
namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public class AmountDBEncryptField : AmountField
    {
    }
}
