// Stand-in for the platform's Kingdee.BOS.Msg.UnifiedProcessModel.ToDoData: a to-do sent to the chat platform's unified to-do interface.
using System.Collections.Generic;

namespace Kingdee.BOS.Msg.UnifiedProcessModel
{
    public class ToDoData : UnifiedProcessBaseData
    {
        public ToDoData()
        {
            this.Todo = new List<TodoInfo>();
        }

        public string ActivityId { get; set; }

        public string YzjMsgId { get; set; }

        public string Creator { get; set; }

        public string Title { get; set; }

        public string ProcessUrl { get; set; }

        public string WebLink { get; set; }

        public string MobileLink { get; set; }

        public string WebFlowLink { get; set; }

        public string MobileFlowLink { get; set; }

        public List<TodoInfo> Todo { get; set; }
    }
}
