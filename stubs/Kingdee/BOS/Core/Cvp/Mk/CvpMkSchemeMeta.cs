// Stand-in for the platform's Kingdee.BOS.Core.Cvp.Mk.CvpMkSchemeMeta: how a field's values are masked (type, and where: form, print, web API, export).
using System;

namespace Kingdee.BOS.Core.Cvp.Mk
{
    [Serializable]
    public class CvpMkSchemeMeta
    {
        public string MkType { get; set; }

        public string MkForm { get; set; }

        public string MkPrint { get; set; }

        public string MkWebAPI { get; set; }

        public string MkExport { get; set; }
    }
}
