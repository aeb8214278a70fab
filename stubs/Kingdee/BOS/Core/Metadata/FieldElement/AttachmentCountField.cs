// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FieldElement.AttachmentCountField: the attachment count field.
namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public class AttachmentCountField : Field
    {
    }
}
