// Stand-in for the platform's Kingdee.BOS.SQL.Exception.ParserException: a statement the platform's SQL translation could not read.
namespace Kingdee.BOS.SQL.Exception
{
    public class ParserException : SqlTranslateException
    {
        public ParserException(string message, System.Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
