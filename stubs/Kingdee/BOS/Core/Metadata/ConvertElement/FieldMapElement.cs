// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ConvertElement.FieldMapElement: how one target field gets its value from the source bill.
using System;

namespace Kingdee.BOS.Core.Metadata.ConvertElement
{
    [Serializable]
    public class FieldMapElement
    {
        public string SourceFieldKey { get; set; }

        public string SourceFieldName { get; set; }

        public string TargetFieldKey { get; set; }

        public ValueConvertMode ValueConvertMode { get; set; }

        public string Formula { get; set; }

        public bool OnlyTakeApprovedData { get; set; }

        public bool OnlyTakeUsedData { get; set; }

        public bool OnlyAgain { get; set; }

        public bool IsFilter { get; set; }

        // When the source base data is not assigned to the target organisation, its value is set later by the org-split batch.
        public bool BreakForNoDistribute { get; set; }
    }
}
