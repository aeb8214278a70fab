// Stand-in for the platform's Kingdee.BOS.Msg.UnifiedProcessModel.UnifiedProcessBaseData: the common part of a request to the chat platform's unified to-do interface.
using Newtonsoft.Json;

namespace Kingdee.BOS.Msg.UnifiedProcessModel
{
    public class UnifiedProcessBaseData
    {
        public string AppId { get; set; }

        public string Eid { get; set; }

        [JsonIgnore]
        public string MsgSource { get; set; }

        [JsonIgnore]
        public string MsgSummary { get; set; }

        [JsonIgnore]
        public long kDMsgId { get; set; }

        public object OriginalData { get; set; }
    }
}
