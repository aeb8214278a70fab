using Kingdee.BOS.Core.Warn.Message;

namespace Kingdee.BOS.App.Core.Warn
{
    /// <summary>
    /// 预警消息执行器
    /// </summary>
    public class WanMessageSender
    {

    }
}
