/*
 * Custom operation whose transaction step does nothing. After the base call, the result's message
 * is shown only when the operation did not succeed.
 */
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.App.Core
{
    /// <summary>
    /// 自定义操作
    /// </summary>
    public class CustomOperation : AbstractOprerationService
    {
        public CustomOperation(Kingdee.BOS.Context ctx) : base(ctx) { }

        protected override void ExecuteOperatinTransaction(DynamicObject[] objs)
        {
        }

        /// <summary>
        /// 调用事务型操作API
        /// </summary>
        protected override void CallOperatinTransaction(DynamicObject[] objs)
        {
            base.CallOperatinTransaction(objs);

            // Evaluated after the base call so that it reflects the final success flag.
            OperationResult.IsShowMessage = !OperationResult.IsSuccess;
        }
    }
}
