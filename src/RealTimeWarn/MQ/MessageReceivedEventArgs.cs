namespace Kingdee.BOS.App.Core.RealTimeWarn.MQ
{
    /// <summary>
    /// 消息接收到事件数据类
    /// </summary>
    public class MessageReceivedEventArgs : MessageEventArgs
    {
    }
}
