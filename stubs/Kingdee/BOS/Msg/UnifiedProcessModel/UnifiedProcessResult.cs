// Stand-in for the platform's Kingdee.BOS.Msg.UnifiedProcessModel.UnifiedProcessResult<T>: the answer of the chat platform's unified to-do interface.
namespace Kingdee.BOS.Msg.UnifiedProcessModel
{
    public class UnifiedProcessResult<T>
    {
        public UnifiedProcessResult()
        {
        }

        public UnifiedProcessResult(bool success)
        {
            this.Success = success;
        }

        public UnifiedProcessResult(bool success, ExecuteStatus status)
            : this(success)
        {
            this.Status = status;
        }

        public bool Success { get; set; }

        public ExecuteStatus Status { get; set; }

        public string Error { get; set; }

        public T Data { get; set; }
    }
}
