// Stand-in for the platform's Kingdee.BOS.KDBusinessException: a business rule refused the request.
using System;

namespace Kingdee.BOS
{
    public class KDBusinessException : KDException
    {
        public KDBusinessException(string code, string message)
            : base(code, message)
        {
        }

        public KDBusinessException(string code, string message, Exception innerException)
            : base(code, message, innerException)
        {
        }
    }
}
