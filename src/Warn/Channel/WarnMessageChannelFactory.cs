/*
 * Turns a channel kind into a new channel object bound to the given parsing context; callers then
 * call Send on it. Each supported kind maps to exactly one channel class, and any other value
 * throws.
 */
using Kingdee.BOS.Core.Warn;
using Kingdee.BOS.Core.Warn.Message;
using Kingdee.BOS.Log;
using System;

namespace Kingdee.BOS.App.Core.Warn.Channel
{
    /// <summary>
    /// 消息发送通道工厂
    /// </summary>
    public class WarnMessageChannelFactory
    {

        #region 实例
        /// <summary>
        /// Each read returns a new factory; it holds no state, so nothing is shared between uses.
        /// </summary>
        public static WarnMessageChannelFactory Instance
        {
            get { return new WarnMessageChannelFactory(); }
        }
        #endregion

        #region 工厂方法

        /// <summary>
        /// 创建消息发送通道
        /// </summary>
        public IWarnMessageChannel Create(Kingdee.BOS.Core.Warn.WarnMessageChannel channel,ParsingContext parsingContext)
        {
            // A new channel is built per call, so each starts with empty cached metadata and the
            // caller's parsing context.
            switch (channel)
            {
                case Kingdee.BOS.Core.Warn.WarnMessageChannel.SystemMessageChannel:
                    {
                        // The system channel both saves messages and pushes them to the message
                        // center.
                        return new NomalWarnMessageChannel(parsingContext);
                    }
                case Kingdee.BOS.Core.Warn.WarnMessageChannel.LightAppChannel:
                    {
                        return new LightAppWarnMessageChannel(parsingContext);
                    }
                case Kingdee.BOS.Core.Warn.WarnMessageChannel.XunTongMessageChannel:
                    {
                        return new XunTongMessageChannel(parsingContext);
                    }
                case Kingdee.BOS.Core.Warn.WarnMessageChannel.MobileMessageChannel:
                    {
                        return new MobileWarnMessageChannel(parsingContext);
                    }
                case Kingdee.BOS.Core.Warn.WarnMessageChannel.EmailMessageChannel:
                    {
                        return new MailWarnMessageChannel(parsingContext);
                    }
                case Kingdee.BOS.Core.Warn.WarnMessageChannel.DisplayChannel:
                    {
                        return new WarnMsgDisplayChannel(parsingContext);
                    }
                    // The card channel only stores card messages and options; it pushes nothing.
                    case Kingdee.BOS.Core.Warn.WarnMessageChannel.WarnCardChannel:
                    {
                        return new WarnCardMessageChannel(parsingContext);
                    }
                case Kingdee.BOS.Core.Warn.WarnMessageChannel.QywxDdChannel:
                    {
                        return new QywxDdMessageChannel(parsingContext);
                    }
                default:
                    // Any channel value without a case above fails here instead of returning null.
                    throw new NotImplementedException("not notimplemented warn mesage channel");
            }
        }

        #endregion
    }
}
