// Stand-in for the platform's Kingdee.BOS.Core.Cvp.CvpActivateForm: data of the data protection (CVP) service.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Cvp
{
    [Serializable]
    public class CvpActivateForm
    {
        public string FormId { get; set; }

        public LocaleValue FormName { get; set; }

        public Kingdee.BOS.Core.Metadata.FormMetadata MetaData { get; set; }

        public List<CvpActivateFieldItem> Items { get; set; }
    }
}
