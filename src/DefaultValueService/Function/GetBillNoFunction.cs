/*
 * Default-value function that returns the bill number generated by IBusinessDataService for the
 * model's current data object. It does this only when called with exactly one parameter equal to
 * @CurrentBillNo, ignoring case. Any other parameter list, or an empty result from the service,
 * yields "".
 */
using System;
using System.Linq;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.Expression;
using Kingdee.BOS.Core.DynamicForm.Function;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core.DefaultValueService.Function
{
    /// <summary>
    /// 取得单据编号函数。
    /// </summary>
    public class GetBillNoFunction : AbstractFunction
    {
        /// <summary>
        /// 默认实现
        /// </summary>
        /// <returns></returns>
        public override object Eval()
        {
            // The parameter provider must be an ExpressionEvaluator, because the model, form and
            // context are all reached through it; any other provider makes the cast throw.
            var paras = (ExpressionEvaluator)ParamValueProvider;

            // 得到业务数据模型
            DynamicObject dobj = paras.Model.DataObject;
            // 得到业务表单
            BusinessInfo bi = paras.Model.BusinessInfo;
            Form form = bi.GetForm();
            string formID = form.Id;
            // 得到当前上下文
            Context ctx = paras.Model.Context;

            // 目前，只考虑@CurrentBillNo
            if (this.Parameters.Length == 1 && this.Parameters[0].EqualsIgnoreCase("@CurrentBillNo"))
            {
                var bizDataService = ServiceHelper.GetService<IBusinessDataService>();
                // The single data object is wrapped in a one-element array, so only the first
                // returned entry is relevant.
                var billNoInfos = bizDataService.GetBillNo(ctx, bi, new DynamicObject[] { dobj }, null, "");
                // A null or empty result from the service becomes "" rather than null.
                if (billNoInfos != null && billNoInfos.Count() > 0)
                {
                    return billNoInfos[0].BillNo;
                }

                return "";
            }
            else
            {
                return "";
            }
        }
    }
}
