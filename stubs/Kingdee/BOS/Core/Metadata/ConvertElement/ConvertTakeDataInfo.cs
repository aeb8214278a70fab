// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ConvertElement.ConvertTakeDataInfo: what a conversion hands on with a target bill (attachments to copy, take-over failures).
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Metadata.ConvertElement
{
    [Serializable]
    public class ConvertTakeDataInfo
    {
        public List<ConvertAttachmentResultInfo> Attchments { get; set; }

        public List<KeyValuePair<TakeFailType, string>> TakeFails { get; set; } = new List<KeyValuePair<TakeFailType, string>>();
    }
}
