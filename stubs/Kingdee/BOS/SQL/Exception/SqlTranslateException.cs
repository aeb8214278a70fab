// Stand-in for the platform's Kingdee.BOS.SQL.Exception.SqlTranslateException: a statement the platform's SQL translation could not turn into the target dialect.
namespace Kingdee.BOS.SQL.Exception
{
    public class SqlTranslateException : System.Exception
    {
        public SqlTranslateException(string message, System.Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
