/*
 * Aborts workflow process instances by one of two routes, chosen by whether an operation number is
 * given. With a number, an AbortProcInst operation is initialized with the business info and
 * option, then run on the ids. Without one, the instance ids come from the option's "ProcInstIds"
 * variable and go to IProcInstService.AbortProcInstWithOutUnAudit.
 */
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;
using Kingdee.BOS.Workflow.Contracts;
using System.Linq;

namespace Kingdee.BOS.App.Core
{
    public class AbortProcInstService : OperationService, IAbortProcInstService
    {
        public virtual IOperationResult Abort(Context ctx, BusinessInfo info, object[] ids, string operationNumber, OperateOption option = null)
        {
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(operationNumber))
            {
                AbortProcInst operation = new AbortProcInst(ctx);
                operation.Initialize(info, operationNumber, option);
                // Only the first element is checked. If it is a DynamicObject, every element is
                // cast with "as", so any later item of another type becomes null.
                if (ListUtils.IsEmpty(ids) || !(ids.FirstOrDefault() is DynamicObject))
                {
                    //适用场景：根据内码更新流程状态
                    return operation.Excute(ids);
                }
                return operation.Excute(ids.Select(m => m as DynamicObject).ToArray());
            }
            // A fresh option is created so the operation type can be stored on it.
            if (option == null)
            {
                option = OperateOption.Create();
            }
            option.SetVariableValue("procOperationType", ProcInstOperationType.AbortProcInst);
            // If the variable is absent, null is passed on.
            string[] procInstIds = option.GetVariableValue<string[]>("ProcInstIds", null);
            IProcInstService procInstService = ServiceHelper.GetService<IProcInstService>();
            return procInstService.AbortProcInstWithOutUnAudit(ctx, procInstIds, option);
        }
    }
}
