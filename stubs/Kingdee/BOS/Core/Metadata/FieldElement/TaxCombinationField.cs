// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FieldElement.TaxCombinationField: a tax combination field.
namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public class TaxCombinationField : BaseDataField
    {
    }
}
