// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ConvertElement.AttachmenLevel: the level an attachment hangs on.
namespace Kingdee.BOS.Core.Metadata.ConvertElement
{
    public enum AttachmenLevel
    {
        FormLevel = 0,
        // A bill head's attachments are the form's own (entry id '-1', matched on the bill id), the level the conversion carries as the head's.
        Header = FormLevel,
        Entry = 2,
        SubEntry = 3
    }
}
