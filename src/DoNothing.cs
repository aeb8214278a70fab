/*
 * No-op operation: its transaction step does no work, and it returns a result flagged not to show
 * a message.
 */
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.App.Core
{
    /// <summary>
    /// 空操作处理类
    /// </summary>
    public class DoNothing : AbstractOprerationService
    {
        public DoNothing(Kingdee.BOS.Context ctx) : base(ctx) { }

        protected override IOperationResult CreateOperationResult()
        {
            IOperationResult result = base.CreateOperationResult();
            // Set on the base result before it is returned, so callers of this no-op get no
            // message.
            result.IsShowMessage = false;
            return result;
        }

        protected override void ExecuteOperatinTransaction(DynamicObject[] objs)
        {
        }
    }
}
