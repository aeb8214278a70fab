// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FieldElement.IRelatedFlexGroupFieldAppearance: the appearance of a flex group field, with the layout of its dimensions.
namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public interface IRelatedFlexGroupFieldAppearance
    {
        LayoutInfo RelateFlexLayoutInfo { get; set; }
    }
}
