// Stand-in for the platform's Kingdee.BOS.Msg.UnifiedProcessModel.DealToDoByActivityIdData: a request body of the chat platform's unified to-do interface.
namespace Kingdee.BOS.Msg.UnifiedProcessModel
{
    public class DealToDoByActivityIdData : UnifiedProcessBaseData
    {
        public string FlowId { get; set; }

        public string ActivityId { get; set; }
    }
}
