// Stand-in for the platform's Kingdee.BOS.Core.Attachment.AttachmentKey: what attachments are asked for (form, bills, entry row).
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Attachment
{
    public class AttachmentKey
    {
        // The form id the attachments are kept under.
        public string BillType { get; set; }

        public string BillInterID { get; set; }

        public List<string> BillInterIds { get; set; } = new List<string>();

        public string EntryKey { get; set; }

        public string EntryInterID { get; set; }

        public AttachFilterMode FilterMode { get; set; }
    }
}
