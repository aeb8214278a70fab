// Stand-in for the platform's Kingdee.BOS.Core.Attachment.AttachFilterMode: whether attachments are found by bill alone or by bill and entry row.
namespace Kingdee.BOS.Core.Attachment
{
    public enum AttachFilterMode
    {
        FilterByInterId,
        Entry
    }
}
