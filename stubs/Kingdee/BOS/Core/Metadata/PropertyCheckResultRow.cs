// Stand-in for the platform's Kingdee.BOS.Core.Metadata.PropertyCheckResultRow: one finding of a metadata check.
namespace Kingdee.BOS.Core.Metadata
{
    public class PropertyCheckResultRow
    {
        public PropertyCheckResultRow(CheckResultType resultType, string message)
        {
            this.ResultType = resultType;
            this.Message = message;
        }

        public CheckResultType ResultType { get; set; }

        public string Message { get; set; }

        public enum CheckResultType
        {
            Warning = 0,
            Error = 1,
            ERROR = Error
        }
    }
}
