// Stand-in for the platform's Kingdee.BOS.Msg.UnifiedProcessModel.ChangeToDoDataStatusData: a request body of the chat platform's unified to-do interface.
using System.Collections.Generic;

namespace Kingdee.BOS.Msg.UnifiedProcessModel
{
    public class ChangeToDoDataStatusData : UnifiedProcessBaseData
    {
        public List<string> BizIds { get; set; }
    }
}
