// Stand-in for the platform's Kingdee.BOS.Mobile.Metadata.FormElement.MobileBillForm: the mobile form of a bill, with the bill it shows and its list layout.
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FormElement;

namespace Kingdee.BOS.Mobile.Metadata.FormElement
{
    public class MobileBillForm : Form
    {
        // The id of the bill form the mobile form shows.
        public string BillFormId { get; set; }

        public LayoutInfo ListLayoutInfo { get; set; } = new LayoutInfo();
    }
}
