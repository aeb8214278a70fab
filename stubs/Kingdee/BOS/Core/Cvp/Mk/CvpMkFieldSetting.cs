// Stand-in for the platform's Kingdee.BOS.Core.Cvp.Mk.CvpMkFieldSetting: data of the masking (CVP Mk) settings.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Cvp.Mk
{
    [Serializable]
    public class CvpMkFieldSetting
    {
        public string FormId { get; set; }

        public string MkTypeId { get; set; }

        public List<string> FieldKeys { get; set; }
    }
}
