/*
 * Sends and receives AsyncMessage objects over two paths. Normal traffic goes through clients from
 * MessageClientFactory: Send uses the single shared client, and IsConnectedMq probes with a new
 * client. Messages waiting for user handling go to a local private MSMQ queue that CreateQueue
 * names per database and creates on first use. Send_Exception and Receive_Exception each open that
 * queue, move one message under a single-message transaction with BinaryMessageFormatter, then
 * dispose the queue.
 */
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core.Schedules;
using Kingdee.BOS.CloudQueue;
using System;
using System.Linq;
using System.Messaging;
using System.Transactions;

namespace Kingdee.BOS.App.Core.ScheduleService
{
    /// <summary>
    /// 基于消息队列的异步消息的发送和接收
    /// </summary>
    public class MessageQueueAsyncService
    {
        /// <summary>
        /// MSMQ消息队列的路径，每个IP对应多个队列
        /// </summary>
        public const string ASYNCQUEUENAME = @".\private$\K3AsyncQueue";

        /// <summary>
        /// 队列
        /// </summary>
        public const string EX_ASYNCQUEUENAME = @".\private$\K3EXQueue";

        /// <summary>
        /// 判断连接消息队列服务器情况
        /// </summary>
        /// <returns></returns>
        public bool IsConnectedMq()
        {
            // A separate new client is used and disconnected after reading its state, so the probe
            // leaves no connection open and leaves the shared sending client alone.
            var factory = MessageClientFactory.GetNewWorkflowMsgSendClient();
            var isConnect = factory.IsConnected();
            factory.DisConnect();
            return isConnect;
        }

        /// <summary>
        /// 发送消息给队列服务器
        /// </summary>
        /// <param name="msg"></param>
        public void Send(AsyncMessage msg)
        {
            // The shared client is left connected after sending.
            var sendClient = MessageClientFactory.GetSingleWorkflowMsgSendClient();
            sendClient.SendMessage(msg);
        }

        /// <summary>
        /// 接收队列服务器消息
        /// </summary>
        /// <returns></returns>
        [Obsolete("本方法作废，请使用消息客户端工厂接受消息。")]
        public AsyncMessage Receive()
        {
            //先用事物获取信息
            var que = new MessageQueue(ASYNCQUEUENAME);
            // Receive blocks until a message arrives. Single runs the receive in its own internal
            // MSMQ transaction.
            var recv = que.Receive(MessageQueueTransactionType.Single);
            // The formatter is set before Body is read, so the body is deserialized with the
            // binary formatter.
            recv.Formatter = new BinaryMessageFormatter();
            que.Dispose();

            // The as cast yields null when the body is not an AsyncMessage.
            return recv.Body as AsyncMessage;
        }

        /// <summary>
        /// 发送消息等待用户处理
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="dbId"></param>
        public void Send_Exception(AsyncMessage msg, string dbId)
        {
            var queue = CreateQueue(dbId);
            // Suppress keeps the MSMQ send out of any ambient transaction, so the message stays
            // queued even if the caller's transaction rolls back.
            using (var ts = new KDTransactionScope(TransactionScopeOption.Suppress))
            {
                var tMessage = new Message();
                tMessage.Formatter = new BinaryMessageFormatter();
                tMessage.Body = msg;
                // Single matches the transactional flag that CreateQueue passes when it creates
                // the queue.
                queue.Send(tMessage, MessageQueueTransactionType.Single);
                ts.Complete();
            }
            queue.Dispose();
        }

        /// <summary>
        /// 接收等待用户处理的消息
        /// </summary>
        /// <param name="dbId"></param>
        public AsyncMessage Receive_Exception(string dbId)
        {
            var queue = CreateQueue(dbId);
            // Blocks until the queue for this dbId holds a message, then takes it in its own
            // single-message transaction.
            var recv = queue.Receive(MessageQueueTransactionType.Single);
            recv.Formatter = new BinaryMessageFormatter();
            queue.Dispose();

            return recv.Body as AsyncMessage;
        }

        /// <summary>
        /// 创建MSMQ队列
        /// </summary>
        /// <param name="dbId"></param>
        /// <returns></returns>
        public static MessageQueue CreateQueue(string dbId)
        {
            // For a dbId of "X1" the name becomes the exception queue path plus "_X1". A null,
            // empty or whitespace dbId uses the base path unchanged.
            var queue_name = EX_ASYNCQUEUENAME;
            if (!string.IsNullOrWhiteSpace(dbId))
            {
                queue_name = queue_name + "_" + dbId;
            }
            MessageQueue myQueue;
            if (!MessageQueue.Exists(queue_name))
            {
                // The true argument makes the queue transactional. Full control for SYSTEM, the
                // current Windows identity and the Administrators group is granted only when the
                // queue is created here.
                myQueue = MessageQueue.Create(queue_name, true);
                myQueue.SetPermissions("SYSTEM", MessageQueueAccessRights.FullControl);
                myQueue.SetPermissions(System.Security.Principal.WindowsIdentity.GetCurrent().Name, MessageQueueAccessRights.FullControl);
                var entry = new Trustee() { Name = "Administrators", TrusteeType = TrusteeType.Group };
                var ace = new MessageQueueAccessControlEntry(entry, MessageQueueAccessRights.FullControl);
                myQueue.SetPermissions(ace);
            }
            // A fresh instance is returned even after Create. The caller owns it and must dispose
            // it.
            myQueue = new MessageQueue(queue_name);

            return myQueue;
        }
    }
}
