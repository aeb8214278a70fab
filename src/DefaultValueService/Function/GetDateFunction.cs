/*
 * Supplies the date function base with the current user time and the server time, each taken from
 * ITimeService for the context of the model behind the ExpressionEvaluator.
 */
using System;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.DynamicForm.Expression;
using Kingdee.BOS.Core.DynamicForm.Function;

namespace Kingdee.BOS.App.Core.DefaultValueService.Function
{
    public class GetDateFunction : AbstractGetDateFunction
    {
        /// <summary>
        /// 取得当前用户时间
        /// </summary>
        /// <returns>当前用户时间</returns>
        public override DateTime GetCurrentUserTime()
        {
            // The provider must be an ExpressionEvaluator, because the model's context is reached
            // through it.
            var paras = (ExpressionEvaluator)ParamValueProvider;
            ITimeService _svc = ServiceHelper.GetService<ITimeService>();
            return _svc.GetUserDateTime(paras.Model.Context);
        }

        /// <summary>
        /// 取得当前数据库时间
        /// </summary>
        /// <returns>当前数据库时间</returns>
        public override DateTime GetCurrentSystemTime()
        {
            var paras = (ExpressionEvaluator)ParamValueProvider;
            ITimeService _svc = ServiceHelper.GetService<ITimeService>();
            return _svc.GetSystemDateTime(paras.Model.Context);
        }
    }
}
