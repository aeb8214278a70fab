// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FormElement.AttachmentMenuControlInfo: which field's status turns a bill's attachment menu on and off.
namespace Kingdee.BOS.Core.Metadata.FormElement
{
    public class AttachmentMenuControlInfo
    {
        public string ControlField { get; set; }
    }
}
