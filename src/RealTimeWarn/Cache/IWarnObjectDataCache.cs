using Kingdee.BOS.Core.RealTimeWarn;

namespace Kingdee.BOS.App.Core.RealTimeWarn.Cache
{
    /// <summary>
    /// 提醒单据数据缓存接口
    /// </summary>
    public interface IWarnObjectDataCache
    {
        /// <summary>
        /// 尝试获取是否已启用实时提醒
        /// </summary>
        /// <param name="isEnabledWarn">是否已启用实时提醒</param>
        /// <returns>成功为true,失败为false</returns>
        bool TryGetIsEnabledWarn(out bool isEnabledWarn);
        /// <summary>
        /// 获取是否已启用实时提醒
        /// </summary>
        /// <returns>已启用为true,未启用为false</returns>
        bool IsEnabledWarn();
        /// <summary>
        /// 设置已启用实时提醒状态
        /// </summary>
        /// <param name="isEnabledWarn">是否已启用</param>
        void SetIsEnabledWarn(bool isEnabledWarn);
        /// <summary>
        /// 尝试获取单据是否已启用单据操作下的实时提醒
        /// </summary>
        /// <param name="operactionCode">操作码</param>
        /// <param name="operationEvent">操作事件</param>
        /// <param name="isEnabledWarn">是否已启用</param>
        /// <returns>成功为true,失败为false</returns>
        bool TryGetIsEnabledOnOpreaction(string operactionCode, WarnOperationEvent operationEvent, out bool isEnabledWarn);
        /// <summary>
        /// 获取单据是否已启用单据操作下的实时提醒
        /// </summary>
        /// <param name="operactionCode">操作码</param>
        /// <param name="operationEvent">操作事件</param>
        /// <returns>已启用为true,未启用为false</returns>
        bool IsEnabledOnOpreaction(string operactionCode, WarnOperationEvent operationEvent);
        /// <summary>
        /// 设置单据是否已启用单据操作下的实时提醒
        /// </summary>
        /// <param name="operactionCode">操作码</param>
        /// <param name="operationEvent">操作事件</param>
        /// <param name="isEnabledWarn">是否已启用</param>
        void SetIsEnabledOnOpreaction(string operactionCode, WarnOperationEvent operationEvent, bool isEnabledWarn);
    }
}
