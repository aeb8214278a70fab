// Stand-in for the platform's Kingdee.BOS.Core.Metadata.PreInsertData.Assistant.AssistantPreData: an assistant data type (BOS_ASSISTANTDATA) and its items, as read.
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Metadata.PreInsertData.Assistant
{
    public class AssistantPreData : AbstractPreInsertData
    {
        public List<AssistantPreDataEntry> items { get; set; } = new List<AssistantPreDataEntry>();
    }
}
