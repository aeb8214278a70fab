// Stand-in for the platform's Kingdee.BOS.MessageCenter.Model.MessageSendResultInfo: what the message centre answers to a send.
using System.Collections.Generic;

namespace Kingdee.BOS.MessageCenter.Model
{
    public class MessageSendResultInfo
    {
        public bool IsSuccessed { get; set; }

        public string Message { get; set; }

        public List<MessageItemSendResultInfo> MessageItemSendResults { get; set; }
    }
}
