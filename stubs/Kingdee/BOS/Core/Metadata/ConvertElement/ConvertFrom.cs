// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ConvertElement.ConvertFrom: a rule and the form at its other end.
using System;

namespace Kingdee.BOS.Core.Metadata.ConvertElement
{
    [Serializable]
    public class ConvertFrom
    {
        public string RuleId { get; set; }

        public string FormId { get; set; }
    }
}
