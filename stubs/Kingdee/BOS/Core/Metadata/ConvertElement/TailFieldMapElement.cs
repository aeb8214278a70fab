// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ConvertElement.TailFieldMapElement: a source/target pair of the field whose tail difference is settled and of its split factor.
using System;

namespace Kingdee.BOS.Core.Metadata.ConvertElement
{
    [Serializable]
    public class TailFieldMapElement
    {
        public string SourceTailFieldKey { get; set; }

        public string TargetTailFieldKey { get; set; }

        public string SourceFactorFieldKey { get; set; }

        public string TargetFactorFieldKey { get; set; }

        public bool IsNegativeBusiness { get; set; }

        // The type keys of the base factors whose totals must match.
        public string BaseMulFactorFieldKey { get; set; }
    }
}
