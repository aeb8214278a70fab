/*
 * Starts a page on the application server as a named user on behalf of a scheduled task.
 * GetEntryDataAsyn reads the user, locale and server address from the task's JSON parameters.
 * Login signs an RSAAuth request with the private certificate to get a user token, and SendRequest
 * posts the interleaved token and the original parameters as one form field. Failures before the
 * post come back as a ResultInfo with their own ErrorCode instead of being thrown. GetCloudHostUrl
 * separately derives the site root from the current HTTP request.
 */
using Kingdee.BOS.App.Data;
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.JSON;
using Kingdee.BOS.KDThread;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using Kingdee.BOS.WebApi.Client;
using System;
using System.Data;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Web;

namespace Kingdee.BOS.App.Core
{
    internal class CommonDataService
    {
        /// <summary>
        /// Fallback root for GetCloudHostUrl when the request URL contains no Kingdee.BOS segment.
        /// </summary>
        static string K3CloudDefaultHostUrl = "http://localhost/k3cloud";

        internal static string GetUserToken(string userToken)
        {
            var tick = DateTimeFormatUtils.CurrentTimeMillis().ToString();
            if (tick.Length > 8 && userToken.Length > 4)
            {
                // Interleaves the token with the current millisecond count. With tick
                // 1234567890123 and token abcdefgh, the result is 5678abcd1234efgh90123, so every
                // character of both is kept but reordered. A token of four characters or fewer
                // gets the tick appended instead.
                return tick.Substring(4, 4) + userToken.Substring(0, 4) + tick.Substring(0, 4) + userToken.Substring(4) + tick.Substring(8);
            }
            return userToken + tick;
        }

        public ResultInfo GetEntryDataAsyn(Context ctx, string parameters, DataServiceType serviceType, string pageUrl)
        {
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(parameters))
            {
                return new ResultInfo() { Successful = false, ErrorCode = 1, Message = ResManager.LoadKDString("计划任务缺少参数信息。", "00215132030033754", SubSystemType.BOS) };
            }
            var jo = JSONObject.Parse(parameters);
            var userName = jo.GetString("userName");
            // The name Administrator is replaced, before login, by the name read from t_sec_user
            // for a fixed user id.
            if (StringUtils.EqualsIgnoreCase(userName, "Administrator"))
            {
                var sqlStr = "select fname from t_sec_user where FUSERID = 16394";
                using (var rdr = DBUtils.ExecuteReader(ctx, sqlStr))
                {
                    while (rdr.Read())
                    {
                        userName = DBReaderUtils.GetString(rdr, "fname");
                    }
                }
            }
            // The locale defaults to 2052 when lcid is absent or not a number.
            var lcid = ObjectUtils.Object2Int(jo["lcid"], 2052);
            var serverUrl = jo.GetString("serverUrl");
            var tp = Login(ctx, userName, lcid, serverUrl, serviceType);
            var userToken = tp.Item1;
            // The second value from Login is the FormId of the login response, and it serves here
            // as the base that pageUrl is appended to.
            var hosturl = tp.Item2;
            if (string.IsNullOrWhiteSpace(userToken))
            {
                return new ResultInfo() { Successful = false, ErrorCode = 2, Message = ResManager.LoadKDString("自动登录是失败，UserToken为空。", "00215132030033755", SubSystemType.BOS) };
            }
            if (string.IsNullOrWhiteSpace(hosturl))
            {
                return new ResultInfo() { Successful = false, ErrorCode = 3, Message = ResManager.LoadKDString("获取服务地址失败，请与管理员联系。", "00215132030033756", SubSystemType.BOS) };
            }
            hosturl += pageUrl;
            var reqParms = new JSONObject();
            // The body is a JSON object holding the interleaved token and the untouched parameters
            // string. It is URL-encoded as UTF-8 into a single params field.
            reqParms.Put("userToken", GetUserToken(userToken));
            reqParms.Put("parameters", parameters);
            return SendRequest(hosturl, string.Format("params={0}", HttpUtility.UrlEncode(reqParms.ToString(), Encoding.UTF8)));
        }

        private ResultInfo SendRequest(string url, string data)
        {
            HttpWebRequest httpWebRequest = WebRequest.Create(url) as HttpWebRequest;
            if (httpWebRequest == null)
            {
                return new ResultInfo()
                {
                    Successful = false,
                    ErrorCode = 4,
                    Message = string.Format("url:{0}\r\n error:{1}", url, ResManager.LoadKDString("请求出现问题，无法返回消息信息，请与管理员联系。", "002002000005290", SubSystemType.BOS))
                };
            }
            try
            {
                httpWebRequest.Method = "POST";
                httpWebRequest.ContentType = "application/x-www-form-urlencoded;charset=utf-8";
                byte[] bytes = Encoding.UTF8.GetBytes(data);
                httpWebRequest.ContentLength = bytes.Length;
                using (Stream requestStream = httpWebRequest.GetRequestStream())
                {
                    requestStream.Write(bytes, 0, bytes.Length);
                    requestStream.Flush();
                }

                // Success only means the body was written to the request stream. No response is
                // read, so the page's own outcome is not reported.
                return new ResultInfo()
                {
                    Successful = true
                };
            }
            catch (Exception ex)
            {
                // Any exception while writing, such as a connection failure, is logged and
                // returned as ErrorCode 5 with the target URL.
                Logger.Error("GetEntryDataAsyn", string.Format("url:{0}\r\n error:{1}", url, ex.Message), ex);
                return new ResultInfo()
                {
                    Successful = false,
                    ErrorCode = 5,
                    Message = string.Format("url:{0}\r\n error:{1}", url, ex.Message)
                };
            }
        }

        private Tuple<string, string> Login(Context ctx, string userName, int lcid, string serverUrl, DataServiceType serviceType)
        {
            var para = new JSONObject();
            para.Put("AppId", "RSAAuth");
            para.Put("Username", userName);
            para.Put("Password", userName);
            para.Put("AuthenticateType", (int)AuthenticateType.AuthenticateLog);
            para.Put("AcctID", ctx.DBId);
            // Ticks since DateTime.MinValue, the same value as DateTime.Now.Ticks. It goes into
            // both the signed string and the Timestamp field, so both must come from this one
            // variable.
            var timestamp = (DateTime.Now - DateTime.MinValue).Ticks;

            // The certificate service is found by its assembly-qualified name.
            // GetPrivateCertificate is then invoked through reflection on a fresh instance, with
            // the context and the RSAAuth app id.
            var loginCertType = Type.GetType("Kingdee.BOS.App.Security.Authentication.LoginCertificateAuthServcie,Kingdee.BOS.App.Security");
            var getCertMethod = loginCertType.GetMethod("GetPrivateCertificate");
            var certObj = loginCertType.Assembly.CreateInstance(loginCertType.FullName);
            var cert = getCertMethod.Invoke(certObj, new object[] { ctx, "RSAAuth" }) as string;
            // The whole string is upper-cased before KDRSAUtli.Sign signs it with the certificate.
            var rawData = string.Format("appId={0}&acctID={1}&Username={2}&Password{3}&Timestamp={4}", "RSAAuth", ctx.DBId, userName, userName, timestamp).ToUpperInvariant();

            para.Put("Timestamp", timestamp);
            para.Put("SignedData", KDRSAUtli.Sign(rawData, cert));
            para.Put("KickoutFlag", 2);
            para.Put("Lcid", lcid);
            para.Put("CommonDataServiceType", serviceType.ToString());
            // LoginByRSAAuth receives a two-element JSON array: an empty string followed by the
            // parameter object.
            var jArr = new JSONArray() { string.Empty, para };
            var client = new ApiClient(serverUrl);
            var loginResult = client.LoginByRSAAuth(jArr.ToString());
            var loginJson = JSONObject.Parse(loginResult);
            // A token comes back only when IsSuccessByAPI is true and a Context object is present.
            // Every other outcome yields two empty strings, which the caller reports as ErrorCode
            // 2.
            if (loginJson != null && loginJson.GetBool("IsSuccessByAPI"))
            {
                string formId = loginJson.GetString("FormId");
                var con = loginJson.GetJSONObject("Context");
                if (con != null)
                {
                    string userToken = con.GetString("UserToken");
                    return new Tuple<string, string>(userToken, formId);
                }
            }
            return new Tuple<string, string>(string.Empty, string.Empty);
        }

        internal static string GetCloudHostUrl(Context ctx)
        {
            var hostUrl = K3CloudDefaultHostUrl;
            // This reads HttpContext.Current, so it only works while a web request is being
            // handled.
            System.Uri requestUrl = HttpContext.Current.Request.Url;
            int index = requestUrl.AbsoluteUri.IndexOf("Kingdee.BOS", StringComparison.OrdinalIgnoreCase);
            if (index >= 0)
            {
                hostUrl = requestUrl.AbsoluteUri.Substring(0, index);
            }
            var scheme = requestUrl.Scheme;
            var forwardedProtocol = HTMLReqUrlUtils.GetXForwardedProtocol();
            forwardedProtocol = ObjectUtils.IsNullOrEmptyOrWhiteSpace(forwardedProtocol) ? HttpContext.Current.Request.Url.Scheme : forwardedProtocol;
            if (!StringUtils.EqualsIgnoreCase(forwardedProtocol, scheme))
            {
                hostUrl = forwardedProtocol + hostUrl.Substring(scheme.Length);
            }
            return hostUrl;
        }
    }
}
