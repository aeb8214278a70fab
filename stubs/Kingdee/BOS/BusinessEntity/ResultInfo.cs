// Stand-in for the platform's Kingdee.BOS.BusinessEntity.ResultInfo (and ResultInfo<T>): the outcome of a service call.
namespace Kingdee.BOS.BusinessEntity
{
    public class ResultInfo
    {
        // A success, as the callers' plain returns take it.
        public ResultInfo()
        {
            this.Successful = true;
        }

        public ResultInfo(string message, bool successful)
        {
            this.Message = message;
            this.Successful = successful;
        }

        public bool Successful { get; set; }

        public string Message { get; set; }

        public int ErrorCode { get; set; }
    }

    public class ResultInfo<T> : ResultInfo
    {
        public ResultInfo()
        {
        }

        // A failure, with its message.
        public ResultInfo(string message)
            : base(message, false)
        {
        }

        public ResultInfo(string message, T result)
            : this(message, result, false)
        {
        }

        public ResultInfo(string message, T result, bool successful)
            : base(message, successful)
        {
            this.Result = result;
        }

        public T Result { get; set; }
    }
}
