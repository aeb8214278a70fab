// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FieldElement.MaterialField: a material field.
namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public class MaterialField : BaseDataField
    {
    }
}
