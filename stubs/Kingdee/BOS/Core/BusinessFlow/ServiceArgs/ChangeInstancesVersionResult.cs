// Stand-in for the platform's Kingdee.BOS.Core.BusinessFlow.ServiceArgs.ChangeInstancesVersionResult: the outcome of moving flow instances to another flow version.
using System.Collections.Generic;
using Kingdee.BOS.Core.DynamicForm;

namespace Kingdee.BOS.Core.BusinessFlow.ServiceArgs
{
    public class ChangeInstancesVersionResult
    {
        public OperateResultCollection OperateResult { get; set; } = new OperateResultCollection();
    }
}
