// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FormElement.FormAppearance: how a form is shown (the layout's root appearance).
using Kingdee.BOS.Core.Metadata.ControlElement;

namespace Kingdee.BOS.Core.Metadata.FormElement
{
    public class FormAppearance : ControlAppearance
    {
        // Whether the form's fields take part in field permissions.
        public int FieldPermissionControl { get; set; }

        public int ModeTypeSubId { get; set; }

        public BarDataManager Menu { get; set; }

        public BarDataManager ListMenu { get; set; }
    }
}
