// Stand-in for the platform's Kingdee.BOS.KDException: the platform's exception with an error code.
using System;

namespace Kingdee.BOS
{
    public class KDException : Exception
    {
        public KDException(string code, string message)
            : base(message)
        {
            this.Code = code;
        }

        public KDException(string code, string message, Exception innerException)
            : base(message, innerException)
        {
            this.Code = code;
        }

        public KDException(string code, string message, bool flag)
            : this(code, message)
        {
        }

        public KDException(string code, string message, Exception innerException, bool flag)
            : this(code, message, innerException)
        {
        }

        public string Code { get; set; }
    }
}
