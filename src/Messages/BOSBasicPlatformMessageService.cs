/*
 * Turns platform messages into message-center sends. Both SendSimpleMessage overloads map each
 * input message to a simple-kind BasicPlatformMessageInfo and pass it to SendMessage, which queues
 * the send on a background worker. There the info is converted by GetSimpleMsgInfo or
 * GetObjectMsgInfo, according to its interface type, and handed to the message-center send
 * service. A null or empty input list sends nothing, and send failures are logged rather than
 * raised.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.Log;
using Kingdee.BOS.Core.Msg;
using Kingdee.BOS.MessageCenter.Contracts;
using Kingdee.BOS.MessageCenter.Model;

namespace Kingdee.BOS.App.Core.Messages
{
    /// <summary>
    /// 基础平台发送消息服务
    /// </summary>
    public class BOSBasicPlatformMessageService
    {
        /// <summary>
        /// 发送简易消息
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="sourceNumber"></param>
        /// <param name="msgSends"></param>
        public static void SendSimpleMessage(Context ctx, BPMsgSourceNumber sourceNumber, List<MessageSend> msgSends)
        {
            if (msgSends != null && msgSends.Count > 0)
            {
                foreach (var msgSend in msgSends)
                {
                    //消息只支持单用户，若多用户，则传入所有用户
                    long[] receiverIds = null;
                    // Without Receivers the message is built with null ReceiverIds; otherwise all
                    // receiver ids are collected into one array.
                    if (msgSend.Receivers != null)
                    {
                        receiverIds = msgSend.Receivers.Select(m => m.Recevier_Id).ToArray();
                    }
                    var msgInfo = new BasicPlatformMessageInfo
                    {
                        InterfaceType = BPInterfaceType.SimpleMessage,
                        SoureNumber = sourceNumber,
                        MsgTitle = msgSend.Title,
                        MsgContent = msgSend.Content,
                        ReceiverIds = receiverIds,
                        SenderId = msgSend.SenderId,
                        ObjectTypeId = msgSend.ObjectTypeId,
                    };

                    SendMessage(ctx, msgInfo);//发送消息，为了安全，仅发送简易消息
                }
            }
        }

        /// <summary>
        /// 发送简易消息
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="sourceNumber"></param>
        /// <param name="msgs"></param>
        /// <param name="receiverIds"></param>
        public static void SendSimpleMessage(Context ctx,BPMsgSourceNumber sourceNumber,List<Message> msgs,long[] receiverIds)
        {
            if (msgs != null && msgs.Count > 0)
            {
                // When receiverIds is null or empty, each message goes to its own ReceiverId.
                // Otherwise every message in the list goes to the same shared receiverIds; for
                // example, two messages and ids {5,9} give two sends, each to both users.
                foreach (var msg in msgs)
                {
                    //消息只支持单用户，若多用户，则传入所有用户
                    var recevierIds = (receiverIds == null || receiverIds.Length == 0)
                        ? new long[] { msg.ReceiverId }
                        : receiverIds;

                    var msgInfo = new BasicPlatformMessageInfo
                    {
                        InterfaceType = BPInterfaceType.SimpleMessage,
                        SoureNumber = sourceNumber,
                        MsgTitle = msg.Title,
                        MsgContent = msg.Content,
                        ReceiverIds = recevierIds,
                        SenderId = msg.SenderId,
                        ObjectTypeId = msg.ObjectTypeId,
                    };

                    SendMessage(ctx, msgInfo);//发送消息，为了安全，仅发送简易消息
                }
            }
        }

        /// <summary>
        /// 发送消息
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="msgInfo"></param>
        private static void SendMessage(Context ctx, BasicPlatformMessageInfo msgInfo)
        {
            //异步发送消息，防止业务交易回滚，导致消息无法删除，或消息泄漏
            KDThread.MainWorker.QuequeTask(ctx, () =>
            {
                // The task runs with no ambient transaction, so its work commits on its own, and
                // ts.Complete is still reached after a failure has been caught and logged.
                using (KDTransactionScope ts = new KDTransactionScope(System.Transactions.TransactionScopeOption.Suppress))
                {
                    IMessageSendService _messageSend = Kingdee.BOS.MessageCenter.Contracts.ServiceFactory.GetMessageSendService(ctx);
                    try
                    {
                        // Any other interface type sends nothing but still closes the service; the
                        // two overloads in this class only produce simple messages.
                        if (msgInfo.InterfaceType == BPInterfaceType.SimpleMessage)
                        {
                            SimpleTextMessageSendInfo simpleMsgInfo = GetSimpleMsgInfo(ctx, msgInfo);
                            _messageSend.SendSimpleTextMessage(ctx, simpleMsgInfo);
                        }
                        else if (msgInfo.InterfaceType == BPInterfaceType.ObjectMessage)
                        {
                            ObjectMessageSendInfo objMsgInfo = GetObjectMsgInfo(ctx, msgInfo);
                            _messageSend.SendObjectMessage(ctx, objMsgInfo);
                        }

                    }
                    catch (Exception e)
                    {
                        // A failure is written to the server log with its message and stack trace
                        // under the message's ObjectTypeId, and it is not rethrown.
                        var logService = ServiceHelper.GetService<ILogService>();

                        logService.WriteLog(ctx, new LogObject
                        {
                            Environment = OperatingEnvironment.SERVER,
                            Description = e.Message + e.StackTrace,
                            ObjectTypeId = msgInfo.ObjectTypeId,
                            OperateName = "基础平台消息发送"
                        });
                    }
                    finally
                    {
                        // The send service is closed whether or not sending succeeded.
                        Kingdee.BOS.Contracts.ServiceFactory.CloseService(_messageSend);
                    }

                    ts.Complete();
                }
            });
        }

        private static SimpleTextMessageSendInfo GetSimpleMsgInfo(Context ctx, BasicPlatformMessageInfo msgInfo)
        {
            //去掉审批地址
            string msgTitle = msgInfo.MsgTitle != null ? msgInfo.MsgTitle.Replace("{WF.ApprovalUrl}", "") : msgInfo.MsgTitle;
            // The approval-url placeholder is stripped from title and content alike, and a null
            // value stays null instead of failing on Replace.
            string msgContent = msgInfo.MsgContent != null ? msgInfo.MsgContent.Replace("{WF.ApprovalUrl}", "") : msgInfo.MsgContent;
            // Every simple message gets the same level, channels, message channel and type, plus
            // an empty source id and serial number; SourceNumber is the text of the source number.
            SimpleTextMessageSendInfo simpleMsgInfo = new SimpleTextMessageSendInfo
            {
                Title = msgTitle,
                Content = msgContent,
                ReceiverIds = msgInfo.ReceiverIds,
                Level = 1,
                Channels = new int[] { 1, 4 },
                MessageChannel = 1,
                MsgType = 1,
                ObjectTypeId = msgInfo.ObjectTypeId,
                TopClass = "BOS",
                SubSystem = msgInfo.SubSystem,
                SourceId = "",
                SourceNumber = msgInfo.SoureNumber.ToString(),
                SenderId = msgInfo.SenderId,
                SerialNum = ""
            };

            return simpleMsgInfo;
        }

        private static ObjectMessageSendInfo GetObjectMsgInfo(Context ctx, BasicPlatformMessageInfo msgInfo)
        {
            // An object message carries the primary key and object type instead of a title and
            // content. It uses a fixed template id and the same level, channels and message type
            // as simple messages, and no placeholder is stripped because there is no text.
            var objMsgInfo = new ObjectMessageSendInfo()
            {
                PkId = msgInfo.PkId,
                ObjectTypeId = msgInfo.ObjectTypeId,
                ReceiverIds = msgInfo.ReceiverIds,
                MessageTemplateId = "61791729524da4",
                MessageTemplateInfo = null,
                MsgType = 1,
                TopClass = "BOS",
                SubSystem = msgInfo.SubSystem,
                MsgSettingId = "",
                SourceId = "",
                SourceNumber = msgInfo.SoureNumber.ToString(),
                SenderId = msgInfo.SenderId,
                Level = 1,
                SerialNum = "",
                Channels = new int[] { 1, 4 },
                MessageChannel = 1,
                ReceiverTemplateId = "",
                HandleTag = "",
                LinkPKId = "",
                
            };

            return objMsgInfo;
        }
    }
}
