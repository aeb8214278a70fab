// Stand-in for the platform's Kingdee.BOS.Core.Target.TargetValue: one calculated value of a target (a row of BAS_TargetValue).
using System;
using Kingdee.BOS.Core.Target.Enums;

namespace Kingdee.BOS.Core.Target
{
    [Serializable]
    public class TargetValue
    {
        public string FTargetId { get; set; }

        public string FTargetDimen { get; set; }

        public string FTargetDimenValue { get; set; }

        public string FBelongObject { get; set; }

        public TargetEnums.TargetValueType FTargetValueType { get; set; }

        public DateTime FCreateTime { get; set; }

        public string FValue { get; set; }
    }
}
