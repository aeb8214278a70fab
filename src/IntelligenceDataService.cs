/*
 * Starts IntelligenceDataService tasks and keeps the stored service address current.
 * GetEntryDataAsyn first runs UpdateCloudInfo, which works out the deployment's cloud and region.
 * These are fixed private values, or, for a public-cloud deployment, the result of token, tenant
 * and cloud lookups on a remote gateway. UpdateCloudInfo then asks the service for its client
 * information and saves the returned host and data into the BAS_IntelligenceDataSystemParam system
 * parameter, after which the task is handed to CommonDataService. GetServiceHostUrl reads the
 * saved address back, and every HTTP call goes through the PostData pair.
 */
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.JSON;
using Kingdee.BOS.KDThread;
using Kingdee.BOS.Log;
using Kingdee.BOS.MC.ServiceFacade.KDServiceClient;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using Kingdee.BOS.WebApi.Client;
using System;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace Kingdee.BOS.App.Core
{
    public class IntelligenceDataService : IIntelligenceDataService
    {
        /// <summary>
        /// Base URL for the gateway calls. url1 and url2 are concatenated onto it as they stand,
        /// and url2 expects the access token to be appended last.
        /// </summary>
        const string host = "https://ops.cloudhost.example/boss/";
        const string url1 = "/gateway/auth2/getAccessToken";
        const string url2 = "/gateway/tenant/dataService/getCloudByDomain?accessToken=";

        public ResultInfo GetEntryDataAsyn(Context ctx, string data)
        {
            try
            {
                // A failure to refresh the cloud settings is only logged; the task is still sent
                // afterwards.
                UpdateCloudInfo(ctx);
            }
            catch (Exception ex)
            {
                Logger.Error("GetEntryDataAsyn", "UpdateCloudInfo error.", ex);
            }
            return new CommonDataService().GetEntryDataAsyn(ctx, data, DataServiceType.IntelligenceDataService, "/ids/task/execute");
        }

        public string GetServiceHostUrl(Context ctx)
        {
            var para = ServiceHelper.GetService<ISystemParameterService>().Load(ctx, 0, 0, "BAS_IntelligenceDataSystemParam");
            // Without the parameter object the result is empty, even when the configuration names
            // a service.
            if (para == null)
            {
                return string.Empty;
            }
            string newHandleUrl = string.Empty;
            if (para.DynamicObjectType.Properties.ContainsKey("FIntelligenceUrl"))
            {
                newHandleUrl = ObjectUtils.Object2String(para["FIntelligenceUrl"]);
            }
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(newHandleUrl))
            {
                // An empty stored URL falls back to the DataIntelligenceService configuration
                // value.
                newHandleUrl = KDConfiguration.Current.DataIntelligenceService;
            }
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(newHandleUrl))
            {
                return newHandleUrl.TrimEnd(new char[] { '/' });
            }
            return string.Empty;
        }

        #region IntelligenceConfigScheduleService

        internal void UpdateCloudInfo(Context ctx)
        {
            // Deployments that are not public cloud report the fixed pair PRIVATE and cn-private.
            string cloud = "PRIVATE";
            string region = "cn-private";
            if (ServiceHelper.GetService<IDataCenterService>().IsDeployAsPublicCloud(ctx))
            {
                var publicCloud = GetPublicCloudInfo(ctx);
                if (publicCloud == null)
                {
                    // If any public-cloud lookup fails, nothing is saved and the stored settings
                    // stay as they were.
                    return;
                }
                cloud = publicCloud.Item1;
                region = publicCloud.Item2;
            }
            var settingService = ServiceHelper.GetService<ISystemParameterService>();
            DynamicObject dynCloudInfo = settingService.Load(ctx, 0L, 0L, "BAS_IntelligenceDataSystemParam");
            var cloudHost = dynCloudInfo == null ? string.Empty : ObjectUtils.Object2String(dynCloudInfo["FIntelligenceUrl"]);
            // The host asked is the currently stored URL. When it is empty, GetCloudInfo uses its
            // built-in default.
            var cloudInfo = GetCloudInfo(cloudHost, cloud, region);
            if (cloudInfo == null)
            {
                return;
            }
            // With no saved parameter yet, a blank object is built from the form's metadata so
            // that Save can create it.
            if (dynCloudInfo == null)
            {
                var businessInfo = ((FormMetadata)new MetaDataService().Load(ctx, "BAS_IntelligenceDataSystemParam")).BusinessInfo;
                dynCloudInfo = new DynamicObject(businessInfo.GetDynamicObjectType());
            }
            // The URL field takes clientHost, and the cloud field takes the whole data object as
            // JSON text.
            dynCloudInfo["FIntelligenceUrl"] = cloudInfo.Item2;
            dynCloudInfo["FIntelligenceCloud"] = cloudInfo.Item1;
            settingService.Save(ctx, "BAS_IntelligenceDataSystemParam", dynCloudInfo, 0L, 0L);
        }

        private Tuple<string, string> GetPublicCloudInfo(Context ctx)
        {
            // Three lookups run in order, each needing the previous result: an access token, then
            // the tenant's host from the management center by database id, then the cloud for that
            // host. The first failure is logged at Info level and returns null.
            var accessTokenJson = GetAccessToken();
            AccessTokenResult serObj = KDObjectConverter.DeserializeObject<AccessTokenResult>(accessTokenJson);
            if (serObj == null || serObj.code != 0 || string.IsNullOrWhiteSpace(serObj.accessToken))
            {
                Logger.Info("IntelligenceConfigScheduleService", "获取AccessToken失败。" + accessTokenJson);
                return null;
            }
            var cloudNameProxy = new ManagementCenterServiceProxy();
            cloudNameProxy.HostURL = KDConfiguration.Current.ManagementSiteUrl;
            ClientMcInfo mcTenantInfo = cloudNameProxy.GetMCTenantInfo(ctx.DBId);
            if (mcTenantInfo == null)
            {
                Logger.Info("IntelligenceConfigScheduleService", "获取ClientMcInfo失败。" + ctx.DBId);
                return null;
            }

            var cloudJson = GetCloudBySn(serObj.accessToken, mcTenantInfo.Host);
            var cloudResult = JSONObject.Parse(cloudJson);
            // The code is compared as text, so both a numeric 0 and the string "0" pass.
            if (cloudResult == null || ObjectUtils.Object2String(cloudResult["code"]) != "0")
            {
                Logger.Info("IntelligenceConfigScheduleService", "获取Cloud失败。" + cloudJson);
                return null;
            }
            string dataStr = ObjectUtils.Object2String(cloudResult["data"]);
            CloudInfo cloudObj = KDObjectConverter.DeserializeObject<CloudInfo>(dataStr);
            if (cloudObj == null)
            {
                Logger.Info("IntelligenceConfigScheduleService", "转换CloudInfo失败。" + cloudJson);
                return null;
            }
            return new Tuple<string, string>(cloudObj.cloud, cloudObj.region);
        }

        /// <summary>
        /// Loads or creates the same system parameter object as UpdateCloudInfo and overwrites both
        /// of its fields with the given values.
        /// </summary>
        private void SavePara(Context ctx, string cloudStr, string host)
        {
            var settingService = ServiceHelper.GetService<ISystemParameterService>();
            //Load智能数据配置
            var dynCloudInfo = settingService.Load(ctx, 0L, 0L, "BAS_IntelligenceDataSystemParam");
            if (dynCloudInfo == null)
            {
                var businessInfo = ((FormMetadata)new MetaDataService().Load(ctx, "BAS_IntelligenceDataSystemParam")).BusinessInfo;
                dynCloudInfo = new DynamicObject(businessInfo.GetDynamicObjectType());
            }
            dynCloudInfo["FIntelligenceUrl"] = host;
            dynCloudInfo["FIntelligenceCloud"] = cloudStr;
            settingService.Save(ctx, "BAS_IntelligenceDataSystemParam", dynCloudInfo, 0L, 0L);
        }
        private static string GetAccessToken()
        {
            var url = host + url1;
            var appId = "<app-id>";
            var secret = "<app-secret>";
            var type = "galaxy";
            var timestamp = DateTimeFormatUtils.CurrentTimeMillis(); //毫秒
            var baseParams = $"appId={appId}&nonce={timestamp}&type={type}";
            var strForSign = $"{baseParams}&secret={secret}";
            // The secret is never sent; it only enters the signature. The signature is the
            // lowercase hex MD5 of the upper-cased parameters with the secret appended. The
            // millisecond time serves as the nonce, and the same baseParams text goes into both
            // the signed string and the posted body.
            var sign = MD5(strForSign.ToUpperInvariant());
            var data = $"{baseParams}&sign={sign}";
            // Posted as form-urlencoded, through the default content type of the string overload.
            return PostData(url, data);
        }

        private static string GetCloudBySn(string accessToken, string sn)
        {
            // The access token travels in the query string, and the tenant host is sent as the
            // domain form field.
            var url = host + url2 + accessToken;
            var postData = $"domain={sn}";
            return PostData(url, postData);
        }

        /// <summary>
        /// 获取Cloud。
        /// </summary>
        /// <param name="intelHost">智能数据服务地址</param>
        /// <param name="cloud">SaaS or Galaxy or PRIVATE</param>
        /// <param name="region">cn or cn-private or other</param>
        /// <returns></returns>
        private static Tuple<string, string> GetCloudInfo(string intelHost, string cloud, string region)
        {
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(intelHost))
            {
                intelHost = "https://idata-api.cloudhost.example";
            }
            var url = intelHost.TrimEnd(new char[] { '/' }) + "/ids/k3cloud/client/info";
            var head = new JSONObject();
            head.Add("cloud", cloud);
            head.Add("region", region);
            var headJson = head.ToString();
            // Cloud and region are sent as a JSON body, so the content type is set explicitly.
            var res = PostData(url, headJson, "application/json");
            var json = JSONObject.Parse(res);
            var code = DictionaryUtils.GetValue<int>(json, "errcode");
            // Only errcode 0 yields a result. Any other code gives null, and UpdateCloudInfo then
            // saves nothing.
            if (code == 0)
            {
                var objData = DictionaryUtils.GetValue<JSONObject>(json, "data");
                return new Tuple<string, string>(objData.ToString(), DictionaryUtils.GetValue<string>(objData, "clientHost"));
            }
            return null;
        }
        #endregion

        /// <summary>
        /// Returns the digest as lowercase hex, two characters per byte, so an MD5 result is always
        /// 32 characters long; for example, the byte 0x0A becomes 0a.
        /// </summary>
        private static string MD5(string inputText)
        {
            var md5Provider = new MD5CryptoServiceProvider();
            var bytes = Encoding.UTF8.GetBytes(inputText);
            var outputBytes = md5Provider.ComputeHash(bytes);
            string hash = null;
            for (var i = 0; i < outputBytes.Length; i++)
            {
                hash += outputBytes[i].ToString("x2");
            }
            return hash;
        }

        /// <summary>
        /// Sends the bytes as a POST body with the given content type and returns the whole
        /// response, read as UTF-8. The timeout is in seconds, so the default of 20 becomes 20000
        /// milliseconds. Connection and response errors are not caught here, including the
        /// WebException that GetResponse raises for an error status.
        /// </summary>
        private static string PostData(string url, byte[] data, string contentType = "application/json", int timeout = 20)
        {
            HttpWebRequest httpWebRequest = null;
            if (url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
            {
                // SecurityProtocol is a process-wide ServicePointManager setting, so this also
                // limits other HTTPS connections in the process to TLS 1.2. The request itself is
                // sent as HTTP/1.0.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                httpWebRequest = (WebRequest.Create(url) as HttpWebRequest);
                httpWebRequest.ProtocolVersion = HttpVersion.Version10;
            }
            else
            {
                httpWebRequest = (WebRequest.Create(url) as HttpWebRequest);
            }
            if (httpWebRequest == null)
            {
                throw new ApplicationException(string.Format("Invalid url string: {0}", url));
            }
            httpWebRequest.ContentType = contentType;
            httpWebRequest.Method = "POST";
            httpWebRequest.Timeout = timeout * 1000;
            httpWebRequest.ContentLength = (long)data.Length;
            using (Stream requestStream = httpWebRequest.GetRequestStream())
            {
                requestStream.Write(data, 0, data.Length);
                requestStream.Close();
            }
            WebResponse response = httpWebRequest.GetResponse();
            string result;
            using (Stream responseStream = response.GetResponseStream())
            {
                string stringResponse = string.Empty;
                using (StreamReader streamReader = new StreamReader(responseStream, Encoding.UTF8))
                {
                    stringResponse = streamReader.ReadToEnd();
                }
                responseStream.Close();
                result = stringResponse;
            }
            return result;
        }

        /// <summary>
        /// Encodes the text as UTF-8 and defaults to form-urlencoded, unlike the byte overload,
        /// whose default is JSON.
        /// </summary>
        private static string PostData(string url, string data, string contentType = "application/x-www-form-urlencoded", int timeout = 20)
        {
            Encoding encoding = Encoding.UTF8;
            byte[] dataBytes = encoding.GetBytes(data);
            return PostData(url, dataBytes, contentType, timeout);
        }

        #region JSON结果解析类
        /// <summary>
        /// Shape of the token response. GetPublicCloudInfo accepts it only with code 0 and a
        /// non-empty accessToken.
        /// </summary>
        private class AccessTokenResult
        {
            public int code { get; set; }
            public long expireIn { get; set; }
            public string accessToken { get; set; }
            public string message { get; set; }
        }

        /// <summary>
        /// Shape of the data field in the cloud lookup; only cloud and region are read.
        /// </summary>
        private class CloudInfo
        {
            public string cloud { get; set; }
            public string region { get; set; }
            public string name { get; set; }
        }
        #endregion
    }
}
