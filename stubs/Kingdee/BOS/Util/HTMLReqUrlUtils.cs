// Stand-in for the platform's Kingdee.BOS.Util.HTMLReqUrlUtils: facts of the current web request.
using System.Web;

namespace Kingdee.BOS.Util
{
    public static class HTMLReqUrlUtils
    {
        // The scheme a proxy in front of the server was asked with (X-Forwarded-Proto), empty when none.
        public static string GetXForwardedProtocol()
        {
            HttpContext context = HttpContext.Current;
            if (context == null)
            {
                return string.Empty;
            }
            return context.Request.Headers["X-Forwarded-Proto"] ?? string.Empty;
        }
    }
}
