// Stand-in for the platform's Kingdee.BOS.CloudQueue.MessageClientFactory: clients of the message queue server,
// which no machine here runs; they are never connected and cannot send.
using System;
using Kingdee.BOS.Core.Schedules;

namespace Kingdee.BOS.CloudQueue
{
    public static class MessageClientFactory
    {
        public static MessageSendClient GetNewWorkflowMsgSendClient()
        {
            return new MessageSendClient();
        }

        public static MessageSendClient GetSingleWorkflowMsgSendClient()
        {
            return new MessageSendClient();
        }
    }

    // A client of the message queue server.
    public class MessageSendClient
    {
        public bool IsConnected()
        {
            return false;
        }

        public void DisConnect()
        {
        }

        public void SendMessage(AsyncMessage msg)
        {
            throw new InvalidOperationException("The message queue server is not reachable.");
        }
    }
}
