namespace Kingdee.BOS.App.Core.RealTimeWarn.MQ
{
    /// <summary>
    /// 消息发送事件参数类
    /// </summary>
    public class MessageSendEventArgs : MessageEventArgs
    {
    }
}
