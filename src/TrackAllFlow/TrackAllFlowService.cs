/*
 * Implements ITrackAllFlowService by forwarding each call to a new TrackServiceObject built for
 * the given context; nothing is kept between calls, so each request works on its own instance.
 */
using System.Collections.Generic;
using Kingdee.BOS.BusinessEntity.BusinessFlow;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.BusinessFlow.ServiceArgs;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.App.Core.TrackAllFlow
{
    /// <summary>
    /// 业务流程的接口实现
    /// </summary>
    public class TrackAllFlowService : ITrackAllFlowService
    {
        /// <summary>
        /// 根据跨系统组合表生成的当前记录id获取实例
        /// </summary>
        /// <param name="context">上下文</param>
        /// <param name="args">参数</param>
        /// <returns>如果存在一条就返回，不存在就为空，如果存在多条表示不符合获取要求</returns>
        public List<BusinessFlowInstance> GetInstanceByCrossEntity(Context context, LoadInstancesByCrossEntityIdArgs args)
        {
            var trackServiceObject = new TrackServiceObject(context);
            return trackServiceObject.GetInstanceByCrossEntity(args);
        }

        /// <summary>
        /// 获取加载实例的对象
        /// </summary>
        /// <param name="context">上下文</param>
        /// <param name="info">业务对象</param>
        /// <param name="data">动态对象</param>
        /// <returns>加载实例的参数集合</returns>
        public List<LoadInstancesByCrossEntityIdArgs> LoadInstancesByCrossEntityIdArgs(Context context, BusinessInfo info, DynamicObject data)
        {
            var trackServiceObject = new TrackServiceObject(context);
            // This method and the next both build the same kind of argument list; this one starts
            // from loaded metadata and a data object, the next from a form id and primary key.
            return trackServiceObject.LoadInstancesByCrossEntityIdArgs(info, data);
        }

        /// <summary>
        /// 获取加载实例的对象
        /// </summary>
        /// <param name="context">上下文</param>
        /// <param name="formId">表单id</param>
        /// <param name="pkValue">主键</param>
        /// <returns>加载实例的参数集合</returns>
        public List<LoadInstancesByCrossEntityIdArgs> LoadInstancesByCrossEntityIdArgsById(Context context, string formId, string pkValue)
        {
            var trackServiceObject = new TrackServiceObject(context);
            // The form id and primary key are passed through unchanged, and TrackServiceObject
            // turns them into the argument list.
            return trackServiceObject.LoadInstancesByCrossEntityIdArgs(formId, pkValue);
        }
    }
}
