// Stand-in for the platform's Kingdee.BOS.MessageCenter.Model.SimpleTextMessageSendInfo: a plain text message handed to the message centre.
namespace Kingdee.BOS.MessageCenter.Model
{
    public class SimpleTextMessageSendInfo
    {
        public string TopClass { get; set; }

        public string SubSystem { get; set; }

        public string SourceId { get; set; }

        public string SerialNum { get; set; }

        public string Title { get; set; }

        public string Content { get; set; }

        public int Level { get; set; }

        public int MsgType { get; set; }

        public long SenderId { get; set; }

        public long[] ReceiverIds { get; set; }

        public int MessageChannel { get; set; }

        public int[] Channels { get; set; }

        public string SourceNumber { get; set; }

        public string MsgSettingId { get; set; }

        public string LinkPKId { get; set; }

        public string ObjectTypeId { get; set; }
    }
}
