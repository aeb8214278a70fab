// Stand-in for the platform's Kingdee.BOS.Msg.UnifiedProcessModel.TodoInfo: one approver's entry of a unified to-do.
namespace Kingdee.BOS.Msg.UnifiedProcessModel
{
    public class TodoInfo
    {
        public string Approver { get; set; }

        public string BizId { get; set; }

        public string MessageMode { get; set; }

        public string MessageContent { get; set; }
    }
}
