// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ConvertElement.ConvertAttachmentPolicyElement: which levels carry attachments over.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Metadata.ConvertElement
{
    [Serializable]
    public class ConvertAttachmentPolicyElement : ConvertPolicyElement
    {
        public bool EnabledHeader { get; set; }

        public bool EnabledEntry { get; set; }

        public bool EnabledSubEntry { get; set; }

        protected override string PolicyClassName
        {
            get { return "Kingdee.BOS.App.Core.Convertible.ConvertAttachmentPolicy"; }
        }
    }
}
