// Stand-in for the platform's Kingdee.BOS.Core.Cvp.Mk.CvpMkRuleDetail: data of the masking (CVP Mk) settings.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Cvp.Mk
{
    [Serializable]
    public class CvpMkRuleDetail
    {
        public string MkMode { get; set; }

        public string IsSysPreset { get; set; }

        public string Rule { get; set; }
    }
}
