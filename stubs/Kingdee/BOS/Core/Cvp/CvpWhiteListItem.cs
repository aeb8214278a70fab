// Stand-in for the platform's Kingdee.BOS.Core.Cvp.CvpWhiteListItem: data of the data protection (CVP) service.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Cvp
{
    [Serializable]
    public class CvpWhiteListItem
    {
        public string Id { get; set; }

        public string FormId { get; set; }

        public LocaleValue FormName { get; set; }

        public string FieldKey { get; set; }

        public string FieldCaption { get; set; }

        public bool IsEnable { get; set; }

        public bool IsSysPreSet { get; set; }

        public bool IsUsed { get; set; }
    }
}
