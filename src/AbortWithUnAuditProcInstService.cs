/*
 * Dispatches an abort-with-unaudit request in the same two ways. With an operation number, an
 * AbortWithUnAuditProcInst operation runs on the ids as given, with no DynamicObject check.
 * Otherwise the option's "ProcInstIds" variable goes to IProcInstService.AbortProcInst.
 */
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;
using Kingdee.BOS.Workflow.Contracts;

namespace Kingdee.BOS.App.Core
{
    public class AbortWithUnAuditProcInstService : OperationService, IAbortWithUnAuditProcInstService
    {
        public virtual IOperationResult AbortWithUnAudit(Context ctx, BusinessInfo info, object[] ids, string operationNumber, OperateOption option = null)
        {
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(operationNumber))
            {
                AbortWithUnAuditProcInst operation = new AbortWithUnAuditProcInst(ctx);
                operation.Initialize(info, operationNumber, option);
                return operation.Excute(ids);
            }
            // A null option is replaced so the variable can be read below.
            if (option == null)
            {
                option = OperateOption.Create();
            }
            // No "procOperationType" variable is set on this route before the call, and a missing
            // "ProcInstIds" yields null.
            string[] procInstIds = option.GetVariableValue<string[]>("ProcInstIds", null);
            IProcInstService procInstService = ServiceHelper.GetService<IProcInstService>();
            return procInstService.AbortProcInst(ctx, procInstIds, option);
        }
    }
}
