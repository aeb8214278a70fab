// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ConvertElement.ServiceArgs.ConvertServiceArgs: what every conversion request carries (the rule and the caller's own parameters).
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Metadata.ConvertElement.ServiceArgs
{
    [Serializable]
    public abstract class ConvertServiceArgs
    {
        public ConvertRuleElement ConvertRule { get; set; }

        // Parameters the caller hands to the conversion; they become option variables.
        public Dictionary<string, object> CustomParams { get; set; }
    }
}
