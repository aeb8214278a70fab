/*
 * Turns a message URL into a push link on a manager host that is read from the third-party system
 * service. The original URL is carried along in the query string as Base64 and as an encoded path.
 */
using Kingdee.BOS.Contracts;
using Newtonsoft.Json;
using Kingdee.BOS.Util;
using Kingdee.BOS;
using System.Web;
using System;

namespace Kingdee.BOS.App.Core.Messages
{
    public class RebuildUrlHelper
    {
        /// <summary>
        /// 重建url
        /// </summary>
        public static string RebuildUrl(Context ctx, string cloudServiceHost, string appId, string url, bool isWebPort = false)
        {
            // url为空直接返回
            if (string.IsNullOrWhiteSpace(url))
            {
                // Null, empty or whitespace input comes back unchanged, and no service lookup is
                // made.
                return url;
            }

            url = GetPushUrl(ctx, cloudServiceHost, appId, url, isWebPort);

            return url;
        }

        public static string GetPushUrl(Context ctx, string cloudServiceHost, string appId, string url, bool isWebPort = false)
        {
            string base64Url = Convert.ToBase64String(HttpUtility.UrlDecodeToBytes(url));
            string pathAndQuery = HttpUtility.UrlEncode(url.Replace(cloudServiceHost, ""), System.Text.Encoding.UTF8);
            string p = string.Format("originalurl={0}&pathandquery={1}&appid={2}&push={3}", HttpUtility.UrlEncode(base64Url), pathAndQuery, appId, 1);
            var managerUrl = Contracts.ServiceFactory.GetService<IThirdPartySystemService>(ctx).GetManagerUrl(ctx);
            // When no manager URL is returned, the input url is returned unchanged.
            if (managerUrl != null)
            {
                if (isWebPort && managerUrl.WebPortUrl != null)
                {
                    url = managerUrl.WebPortUrl.Trim().TrimEnd(new char[]{'?'}) + "?" + p;
                }
                else
                {
                    url = managerUrl.MsgPortUrl.Trim().TrimEnd(new char[]{'?'}) + "?" + p;
                }
            }

            return url;
        }
    }
}
