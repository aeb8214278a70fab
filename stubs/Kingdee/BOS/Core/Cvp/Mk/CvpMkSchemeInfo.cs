// Stand-in for the platform's Kingdee.BOS.Core.Cvp.Mk.CvpMkSchemeInfo: data of the masking (CVP Mk) settings.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Cvp.Mk
{
    [Serializable]
    public class CvpMkSchemeInfo
    {
        public string FormId { get; set; }

        public string FieldKey { get; set; }

        public string MkType { get; set; }

        public string MkForm { get; set; }

        public string MkPrint { get; set; }

        public string MkWebAPI { get; set; }

        public string MkExport { get; set; }
    }
}
