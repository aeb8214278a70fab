// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ConvertElement.TailBaseFactorFieldMapElement: a source/target pair of a base factor field of tail difference handling.
using System;

namespace Kingdee.BOS.Core.Metadata.ConvertElement
{
    [Serializable]
    public class TailBaseFactorFieldMapElement
    {
        public string SourceFieldKey { get; set; }

        public string TargetFieldKey { get; set; }

        // The kind of base factor the pair is.
        public string TypeKey { get; set; }
    }
}
