// Stand-in for the platform's Kingdee.BOS.Core.BusinessFlow.ServiceArgs.ChangeInstancesVersionArgs: the flow instances to move to another flow version.
using System.Collections.Generic;

namespace Kingdee.BOS.Core.BusinessFlow.ServiceArgs
{
    public class ChangeInstancesVersionArgs
    {
        public IEnumerable<string> InstanceIds { get; set; }

        public string OldFlowId { get; set; }

        public string NewFlowId { get; set; }
    }
}
