// Stand-in for the platform's Kingdee.BOS.KDExceptionDatabase: a database command failed.
using System;

namespace Kingdee.BOS
{
    public class KDExceptionDatabase : KDException
    {
        public KDExceptionDatabase(string code, string message, string sqlSource, Exception innerException)
            : base(code, message, innerException)
        {
            this.SqlSource = sqlSource;
        }

        public string SqlSource { get; set; }
    }
}
