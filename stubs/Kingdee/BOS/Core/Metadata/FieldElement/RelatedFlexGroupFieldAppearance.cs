// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FieldElement.RelatedFlexGroupFieldAppearance: the appearance of a flex group field on a form's layout.
namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public class RelatedFlexGroupFieldAppearance : FieldAppearance, IRelatedFlexGroupFieldAppearance
    {
        // The layout of the flex group's dimension fields.
        public LayoutInfo RelateFlexLayoutInfo { get; set; }
    }
}
