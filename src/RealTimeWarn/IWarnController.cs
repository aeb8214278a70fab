using Kingdee.BOS.Core.RealTimeWarn;

namespace Kingdee.BOS.App.Core.RealTimeWarn
{
    /// <summary>
    /// 提醒控制器接口
    /// </summary>
    public interface IWarnController
    {
        /// <summary>
        /// 是否已启用实时提醒
        /// </summary>
        /// <param name="ctx">上下文对象</param>
        /// <param name="strObjectTypeId">业务对象标识</param>
        bool IsEnabledWarn(Context ctx, string strObjectTypeId);

        /// <summary>
        /// 单据操作下是否已启用实时提醒
        /// </summary>
        /// <param name="ctx">上下文对象</param>
        /// <param name="strObjectTypeId">业务对象标识</param>
        /// <param name="strOperationCode">操作码</param>
        /// <param name="operactionEvent">操作事件</param>
        bool IsEnabledWarn(Context ctx, string strObjectTypeId, string strOperationCode, WarnOperationEvent operactionEvent = WarnOperationEvent.After);
    }
}
