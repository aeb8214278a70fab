/*
 * Builds a DynamicFormModelProxy wired to a context, form metadata and a new service provider, and
 * finds the top-level data object above any row.
 */
using Kingdee.BOS.Core.Bill;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.App.Core.Expression;
using Kingdee.BOS.Core.Metadata.Expression;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS;

namespace Kingdee.BOS.App.Core.PlugInProxy
{
    /// <summary>
    /// DynamicFormModleProxy的辅助类
    /// </summary>
    public static class DynamicFormModelHelper
    {
        /// <summary>
        /// 创建DynamicFormModelProxy.如果单据需要使用插件机制，需要使用上下文，传入BusinessInfo参数
        /// </summary>
        public static DynamicFormModelProxy CreateModelProxy(Context ctx, BusinessInfo info, IDefaultValueCalculator defaultValueCalculater = null)
        {
            var model = new DynamicFormModelProxy();

            var resourceServiceProvider = new FormServiceProvider();

            // The provider handed to the model here is the same instance the services are added to
            // below.
            model.SetContext(ctx, info, resourceServiceProvider);

            model.OpenParameter = new BillOpenParameter(info.GetForm().Id,""){ Context = ctx };

            // 系统自定义计算默认值
            if (defaultValueCalculater != null)
            {
                resourceServiceProvider.Add(typeof(IDefaultValueCalculator), defaultValueCalculater);
            }
            // The expression function service is always registered; the default value calculator
            // is registered only when one is supplied.
            resourceServiceProvider.Add(typeof(IExprFuncService), new ExprFuncService());

            return model;
        }

        /// <summary>
        /// 获取被操作对象的头部动态对象
        /// </summary>
        /// <param name="entityRowData">被操作对象</param>
        public static DynamicObject GetHeadDataObject(DynamicObject entityRowData)
        {
            DynamicObject headData = entityRowData;
            // Climbs the Parent chain, so a detail row returns its parent and so on up to an
            // object with no parent. If a Parent is not a DynamicObject, the cast yields null and
            // null is returned; a null input also returns null.
            while (headData != null && headData.Parent != null)
            {
                headData = headData.Parent as DynamicObject;
            }
            return headData;
        }
    }
}
