// Stand-in for the platform's Kingdee.BOS.Core.Metadata.EntityElement.EntityAppearance: how an entity is shown on a layout.
using Kingdee.BOS.Core.Metadata.ControlElement;

namespace Kingdee.BOS.Core.Metadata.EntityElement
{
    public class EntityAppearance : ControlAppearance
    {
        public Entity Entity { get; set; }

        // The entity's place in the form's tab order.
        public int Tabindex { get; set; }

        public LayoutInfo Layoutinfo { get; set; }
    }
}
