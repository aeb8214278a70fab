// Stand-in for the platform's Kingdee.BOS.Core.BusinessFlow.LineElement: a line of a business-flow chart from one node to another, with its write-back rules and message.
using System.Collections.Generic;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.BusinessFlow
{
    [DataEntityType]
    public class LineElement : Element
    {
        [SimpleProperty]
        public int LineId { get; set; }

        [SimpleProperty]
        public string SourceNodeId { get; set; }

        [SimpleProperty]
        public string TargetNodeId { get; set; }

        public List<string> WriteBackRuleIds { get; set; } = new List<string>();

        public MessageElement Message { get; set; }
    }
}
