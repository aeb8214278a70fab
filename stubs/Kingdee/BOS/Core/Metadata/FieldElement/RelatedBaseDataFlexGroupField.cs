// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FieldElement.RelatedBaseDataFlexGroupField: a flex group of base-data dimensions.
namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public class RelatedBaseDataFlexGroupField : RelatedFlexGroupField
    {
    }
}
