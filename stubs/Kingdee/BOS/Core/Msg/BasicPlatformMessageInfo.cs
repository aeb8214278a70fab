// Stand-in for the platform's Kingdee.BOS.Core.Msg.BasicPlatformMessageInfo: a basic platform message before it is handed to the message centre.
namespace Kingdee.BOS.Core.Msg
{
    public class BasicPlatformMessageInfo
    {
        public BPInterfaceType InterfaceType { get; set; }

        public BPMsgSourceNumber SoureNumber { get; set; }

        public string MsgTitle { get; set; }

        public string MsgContent { get; set; }

        public long[] ReceiverIds { get; set; }

        public long SenderId { get; set; }

        public string ObjectTypeId { get; set; }

        public string PkId { get; set; }

        public string SubSystem { get; set; }
    }
}
