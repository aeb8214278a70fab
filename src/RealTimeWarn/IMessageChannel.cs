/*
 * Sends a MessageInfo in the given context and reports the outcome as a ResultInfo.
 */
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.App.Core.RealTimeWarn.MessageChannel;

namespace Kingdee.BOS.App.Core.RealTimeWarn
{
    /// <summary>
    /// 消息责任链接口
    /// </summary>
    public interface IMessageChannel
    {
        ResultInfo Send(Context ctx, MessageInfo messageInfo);
    }
}
