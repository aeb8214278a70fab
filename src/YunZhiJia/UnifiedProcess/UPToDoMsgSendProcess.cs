using Kingdee.BOS.Msg.UnifiedProcessModel;

namespace Kingdee.BOS.App.Core.YunZhiJia.UnifiedProcess
{
    /// <summary>
    /// 发送待办信息：：开发对接每一个需要发送待办消息的业务对象
    /// </summary>
    public class UPToDoMsgSendProcess<T> : AbstractUnifiedProcessExecute<ToDoData, T>
    {
        private const string TO_DO_PART_URL = @"gateway/flowcenter/native/todo/send?";

        /// <summary>
        /// Passes true, so no to-do is sent while the unified to-do feature is not started.
        /// </summary>
        public UPToDoMsgSendProcess(ToDoData toDoData) 
            : base(toDoData, true)
        {
        }

        protected override string GetApiPath
        {
            get { return TO_DO_PART_URL; }
        }
    }
}
