// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ConvertElement.ConvertAttachmentResultInfo: a source attachment to copy onto a row of a converted target bill.
using System;

namespace Kingdee.BOS.Core.Metadata.ConvertElement
{
    [Serializable]
    public class ConvertAttachmentResultInfo
    {
        public AttachmenLevel Level { get; set; }

        public int AttachmentId { get; set; }

        public string TargetFormId { get; set; }

        public string TargetEntityKey { get; set; }

        public int HeaderIndex { get; set; }

        public int EntryIndex { get; set; }

        public int SubEntryIndex { get; set; }

        public string TargetBillId { get; set; }

        public string TargetBillNo { get; set; }

        public string TargetEntityId { get; set; }
    }
}
