// Stand-in for the platform's Kingdee.BOS.Mobile.Metadata.ControlElement.MobileProxyFieldAppearance: the appearance of a mobile proxy field, with that of its source field.
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Mobile.Metadata.FieldElement;

namespace Kingdee.BOS.Mobile.Metadata.ControlElement
{
    public class MobileProxyFieldAppearance : FieldAppearance
    {
        // The appearance's own field, seen as a proxy.
        public new MobileProxyField Field
        {
            get { return base.Field as MobileProxyField; }
            set { base.Field = value; }
        }

        public FieldAppearance SourceFieldAppearance { get; set; }
    }
}
