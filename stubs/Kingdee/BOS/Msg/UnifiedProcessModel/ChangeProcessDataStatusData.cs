// Stand-in for the platform's Kingdee.BOS.Msg.UnifiedProcessModel.ChangeProcessDataStatusData: a request body of the chat platform's unified to-do interface.
using System.Collections.Generic;

namespace Kingdee.BOS.Msg.UnifiedProcessModel
{
    public class ChangeProcessDataStatusData : UnifiedProcessBaseData
    {
        public List<string> FlowId { get; set; }
    }
}
