// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ConvertElement.ConvertRuleMetaData: the stored metadata of one conversion rule.
using System;

namespace Kingdee.BOS.Core.Metadata.ConvertElement
{
    [Serializable]
    public class ConvertRuleMetaData : AbstractBusinessMetadata
    {
        public ConvertRuleElement Rule { get; set; }
    }
}
