/*
 * Supplies the time function base with the current user time and the server time, each read from
 * ITimeService for the context of the evaluating model.
 */
using System;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.DynamicForm.Expression;
using Kingdee.BOS.Core.DynamicForm.Function;

namespace Kingdee.BOS.App.Core.DefaultValueService.Function
{
    /// <summary>
    /// 获取系统服务器当前时间戳的函数。
    /// </summary>
    public class GetTimeFunction : AbstractGetTimeFunction
    {
        public override DateTime GetCurrentUserTime()
        {
            // The cast requires the provider to be an ExpressionEvaluator.
            var paras = (ExpressionEvaluator)this.ParamValueProvider;
            ITimeService _svc = ServiceHelper.GetService<ITimeService>();
            return _svc.GetUserDateTime(paras.Model.Context);
        }

        public override DateTime GetCurrentSystemTime()
        {
            var paras = (ExpressionEvaluator)this.ParamValueProvider;
            ITimeService _svc = ServiceHelper.GetService<ITimeService>();
            return _svc.GetSystemDateTime(paras.Model.Context);
        }
    }
}
