// Stand-in for the platform's Kingdee.BOS.Msg.TodoStatusMessage: a change of state of to-do messages on the mobile chat platform.
namespace Kingdee.BOS.Msg
{
    public class TodoStatusMessage : AbstractXTMessage
    {
        public string MsgIds { get; set; }

        public string Status { get; set; }

        public bool IsRead { get; set; }

        public bool IsDelete { get; set; }

        public bool IsSync { get; set; }

        public string flowId { get; set; }

        public string activityId { get; set; }
    }
}
