// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ConvertElement.BillTypeMapElement: one source bill type to target bill type pair of a rule.
using System;

namespace Kingdee.BOS.Core.Metadata.ConvertElement
{
    [Serializable]
    public class BillTypeMapElement
    {
        public string SourceBillTypeId { get; set; }

        public string TargetBillTypeId { get; set; }
    }
}
