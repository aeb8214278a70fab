// Stand-in for the platform's Kingdee.BOS.MessageCenter.Model.ObjectMessageSendInfo: a message about a business object handed to the message centre.
using System.Collections.Generic;
using Kingdee.BOS.MessageCenter.Model.Receiver;

namespace Kingdee.BOS.MessageCenter.Model
{
    public class ObjectMessageSendInfo
    {
        public object MessageTemplateInfo { get; set; }

        public string TopClass { get; set; }

        public string SubSystem { get; set; }

        public string MsgSettingId { get; set; }

        public string SourceId { get; set; }

        public string SerialNum { get; set; }

        public string HandleTag { get; set; }

        public string LinkPKId { get; set; }

        public string ObjectTypeId { get; set; }

        public string PkId { get; set; }

        public int[] Channels { get; set; }

        public int Level { get; set; }

        public int MessageChannel { get; set; }

        public string MessageTemplateId { get; set; }

        public int MsgType { get; set; }

        public string ReceiverTemplateId { get; set; }

        public long SenderId { get; set; }

        public string SourceNumber { get; set; }

        public long[] ReceiverIds { get; set; }

        public List<MessageReceiver> MessageReceivers { get; } = new List<MessageReceiver>();

        public void AddMessageReceiver(MessageReceiver receiver)
        {
            this.MessageReceivers.Add(receiver);
        }
    }
}
