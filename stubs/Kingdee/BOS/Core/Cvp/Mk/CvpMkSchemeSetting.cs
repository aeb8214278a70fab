// Stand-in for the platform's Kingdee.BOS.Core.Cvp.Mk.CvpMkSchemeSetting: data of the masking (CVP Mk) settings.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Cvp.Mk
{
    [Serializable]
    public class CvpMkSchemeSetting
    {
        public string Id { get; set; }

        public string FormId { get; set; }

        public string MkForm { get; set; }

        public string MkPrint { get; set; }

        public string MkWebAPI { get; set; }

        public string MkExport { get; set; }
    }
}
