// Stand-in for the platform's Kingdee.BOS.Core.BusinessFlow.ServiceArgs.PushBusinessFlowArgs: a push of bills along a business flow.
using System.Collections.Generic;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.BusinessFlow.ServiceArgs
{
    public class PushBusinessFlowArgs
    {
        public string FormId { get; set; }

        public object[] Ids { get; set; }

        public DynamicObject[] DataEntities { get; set; }
    }
}
