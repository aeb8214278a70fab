/*
 * Two static helpers load business data for warnings: one entity by primary key through the view
 * service, and a form's metadata through the metadata service.
 */
namespace Kingdee.BOS.App.Core.RealTimeWarn
{
    using Kingdee.BOS.Contracts;
    using Kingdee.BOS.Core.Metadata;
    using Kingdee.BOS.Orm.DataEntity;
    using Kingdee.BOS.Util;

    /// <summary>
    /// 提供预警相关功能的工具包含常用获取表单相关信息的方法等
    /// </summary>
    public static class RealTimeWarnUtils
    {
        /// <summary>
        /// 根据业务信息及业务主键数据
        /// </summary>
        /// <param name="ctx">上下文信息</param>
        /// <param name="businessInfo">业务信息对象</param>
        /// <param name="pkId">业务主键</param>
        /// <returns>完整的业务信息</returns>
        public static DynamicObject GetBusinessData(Context ctx, BusinessInfo businessInfo, object pkId)
        {
            IViewService viewService = ServiceFactory.GetViewService(ctx);

            // The entity type comes from businessInfo, so the key must belong to that form.
            DynamicObject obj = viewService.LoadSingle(ctx, pkId, businessInfo.GetDynamicObjectType());

            return obj;
        }

        /// <summary>
        /// 根据服务端表单类型加载服务端表单元数据信息
        /// </summary>
        /// <param name="ctx">上下文信息</param>
        /// <param name="strObjctTypeId">动态表单标识</param>
        /// <returns>表单元数据对象</returns>
        public static FormMetadata GetBusinessFormMeta(Context ctx, string strObjctTypeId)
        {
            IMetaDataService msv = ServiceFactory.GetMetaDataService(ctx);
            // The as-cast returns null when the loaded metadata is not a FormMetadata, so callers
            // must check before use.
            FormMetadata meta = msv.Load(ctx, strObjctTypeId, true) as FormMetadata;
            return meta;
        }
    }
}
