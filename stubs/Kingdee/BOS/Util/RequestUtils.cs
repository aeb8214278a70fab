// Stand-in for the platform's Kingdee.BOS.Util.RequestUtils: facts of the web request being served; this host serves none.
using System;

namespace Kingdee.BOS.Util
{
    public static class RequestUtils
    {
        public static string GetLoginUrl()
        {
            throw new NotSupportedException("stand-in: RequestUtils.GetLoginUrl");
        }
    }
}
