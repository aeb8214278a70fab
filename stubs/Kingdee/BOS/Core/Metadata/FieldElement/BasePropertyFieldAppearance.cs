// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FieldElement.BasePropertyFieldAppearance: the appearance of a base-data property field.
namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public class BasePropertyFieldAppearance : FieldAppearance
    {
        public new BasePropertyField Field
        {
            get { return base.Field as BasePropertyField; }
            set { base.Field = value; }
        }

        // The appearance of the source field the property shows.
        public FieldAppearance SourceFieldAppearance { get; set; }
    }
}
