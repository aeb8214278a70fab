using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.Core.Warn.Enums;
using Kingdee.BOS.Core.Warn.Message;

namespace Kingdee.BOS.App.Core.Warn.Channel
{
    /// <summary>
    /// 消息发送渠道接口
    /// </summary>
    public interface IWarnMessageChannel
    {
        /// <summary>
        /// 发送消息
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="warnMessage">消息</param>
        ResultInfo<WarnEnums.ExecuteStatus> Send(Context ctx, WarnMessage warnMessage);
    }
}
