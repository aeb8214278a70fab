/*
 * Handles a dequeued warning message. It parses the message's warning data and pushes each
 * resulting warn message through the channel that matches that message's model.
 */
using Kingdee.BOS.App.Core.RealTimeWarn.MessageChannel;
using Kingdee.BOS.Core.RealTimeWarn;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core.RealTimeWarn.MQ
{
    /// <summary>
    /// 实时预警消息接收处理器
    /// </summary>
    public class WarnMessageReceiver : IWarnMessageReciver
    {
        public void MessageReceived(MessageReceivedEventArgs e)
        {
            // The as cast gives null for any other MessageItem type. The property reads below
            // would then throw, and MQProcessor's loop catches and logs that error.
            WarnMQMessageItem messageItem = e.MessageItem as WarnMQMessageItem;
            Kingdee.BOS.Context ctx = e.Context;

            IWarnParser warnParser = new WarnParserFactory().Create();
            if (warnParser != null)
            {
                // Messages from the queue are always parsed with the Message model and the
                // EndOperation event, so only rules for the end of an operation are considered.
                WarnParseInfo parseInfo = new WarnParseInfo()
                {
                    WarnData = messageItem.WarnData,
                    ObjectTypeId = messageItem.ObjeTypeId,
                    Model = (int)MessageModel.Message,
                    OperationCode = messageItem.OperactionCode,
                    OperationEvent = WarnOperationEvent.EndOperation
                };

                WarnParseResult parseResult = warnParser.Parse(ctx, parseInfo);
                // Nothing is sent unless the parser reports a warning and returns at least one
                // warn message.
                if (parseResult.IsWarning
                    && !ListUtils.IsEmpty(parseResult.WarnMessageInfo))
                {
                    foreach (var warnMessageInfo in parseResult.WarnMessageInfo)
                    {
                        // Each warn message picks its own channel by its Model. A null channel
                        // skips that message and moves on to the next.
                        IMessageChannel messageChannel = new MessageChanelFactory().Create(warnMessageInfo.Model);
                        if (messageChannel != null)
                        {
                            MessageChannel.MessageInfo messageInfo = new MessageChannel.MessageInfo()
                            {
                                MessageId = warnMessageInfo.MessageId,
                                WarnData = warnMessageInfo.WarnData
                            };
                            messageChannel.Send(ctx, messageInfo);//推送
                        }
                    }
                }
            }
        }
    }
}
