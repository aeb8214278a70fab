// Stand-in for the platform's Kingdee.BOS.Core.Cvp.Mk.CvpMkRuleInfo: data of the masking (CVP Mk) settings.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Cvp.Mk
{
    [Serializable]
    public class CvpMkRuleInfo
    {
        public string RuleId { get; set; }

        public string MkType { get; set; }

        public List<CvpMkRuleDetail> MkRules { get; set; }
    }
}
