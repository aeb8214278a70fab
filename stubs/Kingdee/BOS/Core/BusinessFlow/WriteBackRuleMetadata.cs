// Stand-in for the platform's Kingdee.BOS.Core.BusinessFlow.WriteBackRuleMetadata: a stored write-back rule.
using Kingdee.BOS.Core.Metadata;

namespace Kingdee.BOS.Core.BusinessFlow
{
    public class WriteBackRuleMetadata : AbstractBusinessMetadata
    {
        public WriteBackRuleElement Rule { get; set; }

        public string SourceFormId { get; set; }

        public string TargetFormId { get; set; }

        // The rule applies to bills linked outside any flow.
        public bool AutoFitFreeFlow { get; set; }

        // The rule applies to every business flow.
        public bool AutoFitAllFlows { get; set; }
    }
}
