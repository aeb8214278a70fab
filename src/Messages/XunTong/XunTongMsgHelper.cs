/*
 * Builds Yunzhijia (XunTong) message links and prepares messages for sending. The URL helpers
 * append query parameters only when the URL does not already contain them, choosing "?" or "&"
 * depending on whether a query string is already present. GetUrlToAddDBIdAndRebuildUrl and
 * GetWebUrlAndRebuildUrl chain those helpers and then pass the result to GetTransferUrl, which may
 * rewrite it through RebuildUrlHelper. SendMsgByNewWay checks the Yunzhijia configuration, fills
 * the message's public account code and key, and returns true only when the new sending path
 * applies. InitSourceYunZhijiaReceiverInfo splits msg.Users into numeric user ids and open ids,
 * resolves both through IUserXunTongService, and stores the combined receivers in SourceUsers.
 */
using System;
using System.Text;
using Kingdee.BOS.Contracts;
using System.Collections.Generic;
using Kingdee.BOS.Msg;
using System.Linq;
using Kingdee.BOS.ProductModel;
using Kingdee.BOS.Core.YunZhiJia;
using Kingdee.BOS.Util;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Authentication;
using Kingdee.BOS.JSON;

namespace Kingdee.BOS.App.Core.Messages.XunTong
{
    /// <summary>
    /// 消息中心消息发送帮助类
    /// </summary>
    public class XunTongMsgHelper
    {       
        /// <summary>
        /// 加上租户凭据和ERP环境信息，走云关联地址
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="url"></param>
        /// <returns></returns>
        public static string GetUrlToAddDBId(Context ctx, string url, ref string msg)
        {
            // GetString guards against a null url for the checks below. When the url is blank, the
            // original argument is returned as it was, but msg has already been given its prefix
            // by then.
            var oldUrl = ObjectUtils.GetString(url);
            msg = ObjectUtils.GetString(msg);
            //云之家才需要前缀
            if (KDConfiguration.Current.IsAllowMutilDCForYunZhiJia
                && msg.IndexOf($"【{ctx.DataCenterName}】") != 0)
            {
                // The prefix is added only when the text does not already start with the bracketed
                // data center name, so repeated calls do not stack it. Example: with
                // DataCenterName "DC1", "Hello" becomes "【DC1】Hello", and a second call leaves it
                // unchanged.
                msg = $"【{ctx.DataCenterName}】{ msg }";
            }

            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(oldUrl))
            {
                return url;
            }

            // This is a plain substring test over the whole URL, so "dbname" appearing anywhere in
            // it skips both parameters. Their values are Base64 of the Encoding.Default bytes of
            // the data center name and the IP address.
            if (!oldUrl.Contains("dbname"))
            {
                if (oldUrl.Contains("?"))
                {
                    var dataCenterNameBase = Convert.ToBase64String(Encoding.Default.GetBytes(ObjectUtils.GetString(ctx.DataCenterName)));
                    var dataCenterIpBase = Convert.ToBase64String(Encoding.Default.GetBytes(ObjectUtils.GetString(ctx.IpAddress)));
                    oldUrl += $"&dbname={dataCenterNameBase}&erpip={dataCenterIpBase}";
                }
                else
                {
                    var dataCenterNameBase = Convert.ToBase64String(Encoding.Default.GetBytes(ObjectUtils.GetString(ctx.DataCenterName)));
                    var dataCenterIpBase = Convert.ToBase64String(Encoding.Default.GetBytes(ObjectUtils.GetString(ctx.IpAddress)));
                    oldUrl += $"?dbname={dataCenterNameBase}&erpip={dataCenterIpBase}";
                }
            }

            // acctid carries ctx.DBId and is added only when the multi-data-center setting is on,
            // unlike GetUrlToAddDbidParams, which always adds it.
            if (KDConfiguration.Current.IsAllowMutilDCForYunZhiJia
                && !oldUrl.Contains("acctid"))
            {
                if (oldUrl.Contains("?"))
                {
                    oldUrl += $"&acctid={ctx.DBId}";
                }
                else
                {
                    oldUrl += $"?acctid={ctx.DBId}";
                }
            }

            return oldUrl;
        }
        /// <summary>
        /// 使用新方式发送消息
        /// 优先使用新方式
        /// 如果存在配置，或者无法确定密钥时使用新方式
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="msg"></param>
        /// <param name="result"></param>
        /// <param name="appId"></param>
        public static bool SendMsgByNewWay(Context ctx, AbstractXTMessage msg, XTSendResult result, string appId)
        {
            // The caller's appId is used only as a fallback when the message has no app id of its
            // own.
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(msg.MsgAppID) && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(appId))
            {
                msg.MsgAppID = appId;
            }
            // Success is assumed first, and each failing branch below resets it and sets a
            // localized reason.
            result.IsSuccess = true;
            //是否存在配置
            var yunZhiJiaInfo = ServiceFactory.GetYunZhiJiaService(ctx).GetYunZhiJiaInfo(ctx);

            // A missing configuration or disabled sending ends the call with false and IsSuccess
            // false.
            if (ObjectUtils.IsNullOrEmpty(yunZhiJiaInfo))
            {
                result.IsSuccess = false;
                result.Msg = ResManager.LoadKDString("未获取到云之家配置，请到【云之家集成配置】页面进行配置!", "00215132030032722", SubSystemType.BOS);
                return false;
            }

            if (!yunZhiJiaInfo.IsSendMsg)
            {
                result.IsSuccess = false;
                result.Msg = ResManager.LoadKDString("未启用云之家发送消息，请到【云之家集成配置】页面进行启用!", "00215132030032723", SubSystemType.BOS);
                return false;
            }

            //私有化采用新消息中心或者公开平台采用新消息中心采用新消息
            //appid为空或者使用KDConfiguration开关（测试环境用）
            if ((yunZhiJiaInfo.IsPrivate && yunZhiJiaInfo.YZJVersion == YZJVersion.NewYZJVersion) ||
                ObjectUtils.IsNullOrEmptyOrWhiteSpace(msg.MsgAppID) || KDConfiguration.Current.IsSendXTMsgByOldWay)
            {//使用旧方式的情况
                //必须同时获取密钥与编码，使用编码会有误
                //优先通过PubAcctCode获取密钥
                if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(msg.PubAcctCode))
                {
                    // Reached for the old path: a private deployment on the new Yunzhijia version,
                    // a message without an app id, or the IsSendXTMsgByOldWay setting. This path
                    // needs PubAcctCode to find the key.
                    result.IsSuccess = false;
                    result.Msg = ResManager.LoadKDString("无法获取公共号密钥,请到【云之家公共号列表】页面进行维护!", "00215132030032724", SubSystemType.BOS);
                }
                else if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(msg.PubAcctKey))
                {//当密钥为空时通过编码获得
                    // If the key is missing, it is first looked up by code through
                    // IPublicAccountService. If that returns nothing, the code is matched against
                    // the system light apps by AccountId. SingleOrDefault throws if more than one
                    // app shares that id.
                    var accountKey = ServiceFactory.GetService<IPublicAccountService>(ctx).GetAccountKeyByID(ctx, msg.PubAcctCode);
                    if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(accountKey))
                    {
                        LightApp adminLightapp = LightApp.SystemLightApps.SingleOrDefault(a=>a.AccountId ==msg.PubAcctCode);

                        if (adminLightapp==null)
                        {
                            result.IsSuccess = false;
                            result.Msg = ResManager.LoadKDString("无法获取公共号密钥,请到【云之家公共号列表】页面进行维护!", "00215132030032724", SubSystemType.BOS);
                        }
                        else
                        {
                            msg.PubAcctCode = adminLightapp.AccountId;
                            msg.PubAcctKey = adminLightapp.AccountKey;
                        }
                    }
                    else
                    {
                        msg.PubAcctKey = accountKey;
                    }
                }
                // The old path always returns false, so false means "send the old way". The caller
                // must read result.IsSuccess to learn whether the code and key were resolved.
                return false;
            }

            //先从系统轻应用中找
            LightApp lightApp = LightApp.SystemLightApps.SingleOrDefault(a => a.AppId == msg.MsgAppID);
            // Otherwise only the existence of a self-built app with this id in the database is
            // checked. The message's code and key are left as they were, and the call returns
            // true.
            if (lightApp == null)
            {//如果系统轻应用中没有，则从数据库中取
                var yunZhiJiaAccessService = ServiceFactory.GetYunZhiJiaAccessService(ctx);
                var lightAppFactory = yunZhiJiaAccessService.GetLightAppOfBuildBySelf(ctx, msg.MsgAppID);
                if (lightAppFactory == null)
                {
                    result.IsSuccess = false;
                    result.Msg = string.Format(ResManager.LoadKDString("没有找到轻应用的编码密钥,appId:{0}", "00215132030032725", SubSystemType.BOS), msg.MsgAppID);
                    return false;
                }
            }
            else
            {
                msg.PubAcctCode = lightApp.AccountId;
                msg.PubAcctKey = lightApp.AccountKey;
            }
            return true;
        }
       
        /// <summary>
        /// 初始化云之家的消息接收者信息
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="msg"></param>
        public static void InitSourceYunZhijiaReceiverInfo(Context ctx, AbstractXTMessage msg)
        {
            // A null message or an empty user list leaves SourceUsers untouched.
            if (msg == null)
            {
                return;
            }

            if (msg.Users == null || msg.Users.Count == 0)
            {
                return;
            }
            // Any exception is logged and swallowed. SourceUsers is assigned only at the end, so a
            // failure leaves it unchanged.
            try
            {
                var userIds = new List<long>();
                var openIds = new List<string>();

                GetOpenIdsAndUserIds(msg, userIds, openIds);

                if (userIds.Count == 0 && openIds.Count == 0)
                {
                    return;
                }

                List<XTReceiverInfo> receivers=new List<XTReceiverInfo>();

                var xunTongUserService = ServiceFactory.GetService<IUserXunTongService>(ctx);

                // Numeric user ids are resolved before open ids, so their receivers come first in
                // the list.
                UserIdsChangeReceiverInfo(ctx, receivers, userIds, xunTongUserService);
                OpenIdsChangeReceiverInfo(ctx, receivers, openIds, xunTongUserService);

                msg.SourceUsers = receivers;
            }
            catch (Exception ex)
            {
                Kingdee.BOS.Log.Logger.Error("BOS","XunTongMsgHelper.InitSourceYunZhijiaReceiverInfo", ex);
            }
           
        }

        /// <summary>
        /// With IsOpenUser set, every non-empty entry is treated as an open id. Otherwise entries
        /// that parse as long go to userIds and the rest go to openIds. Example: ["100","abc",""]
        /// gives userIds [100] and openIds ["abc"]. Duplicates are kept.
        /// </summary>
        static void GetOpenIdsAndUserIds(AbstractXTMessage msg, List<long> userIds, List<string> openIds) 
        {
            if (msg.IsOpenUser)
            {
                foreach (var item in msg.Users)
                {
                    if (!string.IsNullOrEmpty(item))
                    {
                        openIds.Add(item);
                    }
                }
            }
            else
            {
                long userId = 0;
                foreach (var item in msg.Users)
                {
                    if (!string.IsNullOrEmpty(item))
                    {
                        userId = 0;
                        if (long.TryParse(item, out userId))
                        {
                            userIds.Add(userId);
                        }
                        else
                        {
                            openIds.Add(item);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A null service result turns each id into a receiver holding only UserId. Otherwise the
        /// returned receivers are kept, and a bare receiver is added for each id with no match.
        /// Example: ids [1,2] with only 1 resolved give that receiver plus one with UserId 2.
        /// </summary>
        static void UserIdsChangeReceiverInfo(Context ctx, List<XTReceiverInfo> receivers, List<long> userIds, IUserXunTongService xunTongUserService)
        {
            if (userIds.Count == 0)
            {
                return;
            }
            var xts = xunTongUserService.GetYunZhiJiaMsgReceiversByUserIds(ctx, userIds);
            if (xts == null)
            {
                foreach (var item in userIds)
                {
                    XTReceiverInfo xt = new XTReceiverInfo();
                    xt.UserId = item;
                    receivers.Add(xt);
                }
            }
            else
            {
                receivers.AddRange(xts);
                var errorList = userIds.Where(t => !(xts.Where(m => m.UserId == t).Any()));

                foreach (var item in errorList)
                {
                    XTReceiverInfo xt = new XTReceiverInfo();
                    xt.UserId = item;
                    receivers.Add(xt);
                }
            }
        }

        /// <summary>
        /// Same scheme as the numeric ids, but matched and filled by OpenId.
        /// </summary>
        static void OpenIdsChangeReceiverInfo(Context ctx, List<XTReceiverInfo> receivers, List<string> openIds, IUserXunTongService xunTongUserService)
        {
            if (openIds.Count == 0)
            {
                return;
            }
            var xts = xunTongUserService.GetYunZhiJiaMsgReceiversByOpenIds(ctx, openIds);
            if (xts == null)
            {
                foreach (var item in openIds)
                {
                    XTReceiverInfo xt = new XTReceiverInfo();
                    xt.OpenId = item;
                    receivers.Add(xt);
                }
            }
            else
            {
                receivers.AddRange(xts);
                var errorList = openIds.Where(t => !(xts.Where(m => m.OpenId == t).Any()));

                foreach (var item in errorList)
                {
                    XTReceiverInfo xt = new XTReceiverInfo();
                    xt.OpenId = item;
                    receivers.Add(xt);
                }

            }
        }

        /// <summary>
        /// 采用新标准重建URL
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="url"></param>
        /// <param name="cloudServiceHost"></param>
        /// <param name="appId"></param>
        /// <param name="isPrivateCloud"></param>
        /// <returns></returns>
        public static string GetUrlToAddDBIdAndRebuildUrl(Context ctx, string url,string cloudServiceHost, string appId, bool isPrivateCloud, bool isNotRebuildTransferUrl, ref string title)
        {

            // A blank url or appId yields an empty string, not the original url as GetUrlToAddDBId
            // would return. title is passed on as that method's msg and may receive the data
            // center prefix.
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(url) || ObjectUtils.IsNullOrEmptyOrWhiteSpace(appId)
                )
            {
                return "";
            }

            var newUrl = GetUrlToAddDBId(ctx, url, ref title);
            //如果不是任务坐席或建筑，直接跳回
            if (!(appId.Equals("10681") || appId.Equals("10701")))
            {
                // Only app ids 10681 and 10701 go on to transfer-URL rewriting.
                return newUrl;
            }
            GetTransferUrl(ctx, cloudServiceHost, appId, isPrivateCloud, isNotRebuildTransferUrl, ref newUrl, false);
            return newUrl;
        }

        /// <summary>
        /// PC动态表单添加DB后缀后再转换地址
        /// 旧任务坐席只有任务坐席和建云采用这个后缀
        /// 新任务坐席使用动态表单查看
        /// </summary>
        /// <returns></returns>
        public static string GetWebUrlToAddDBId(Context ctx, string pkid, string formid, string formtype, string cloudServiceHost,string appId)
        {
            // The payload identifies the form and session. It is serialized, encoded with the
            // encoding from StartAppParameterUtils, and Base64-encoded into the ud parameter.
            JSONObject json = new JSONObject();
            json["appid"] = appId;
            json["dbid"] = ctx.DBId.ToString();
            json["lcid"] = ctx.LogLocale.LCID.ToString();
            json["origintype"] = "XT";
            json["entryrole"] = "XT";
            json["formid"] = formid;
            json["formtype"] = formtype;
            json["pkid"] = pkid;
            string jsonStr = KDObjectConverter.SerializeObject(json);
            Encoding defaultEncode = StartAppParameterUtils.GetUDArgsEncode();
            string b64 = defaultEncode.GetBytes(jsonStr).ToBase64();

            if (cloudServiceHost.Length > 0 && !cloudServiceHost.EndsWith("/"))
            {
                cloudServiceHost = cloudServiceHost + "/";
            }

            string url = string.Format("{0}html5/index.aspx?udencoding=utf-8&ud={1}", cloudServiceHost, b64);
            // acctid is appended here regardless of the multi-data-center setting.
            url = GetUrlToAddDbidParams(ctx,url);
            return url;
        }

        public static string GetWebUrlAndRebuildUrl(Context ctx, string assignId, string cloudServiceHost, string appId, bool isPrivateCloud, bool isNotRebuildTransferUrl)
        {
            // The assignment id becomes pkid for the WF_AssignApprovalProcessH5 dynamic form. The
            // transfer step runs with isWebPort true, and opentype is added last with its default
            // value.
            var url = GetWebUrlToAddDBId(ctx, assignId, "WF_AssignApprovalProcessH5", "dynamicform", cloudServiceHost, appId);
            GetTransferUrl(ctx, cloudServiceHost, appId, isPrivateCloud, isNotRebuildTransferUrl, ref url, true);
            
           return GetUrlToAddOpentypeParams(url);
        }

        public static void GetTransferUrl(Context ctx,string cloudServiceHost,string appId, bool isPrivateCloud, bool isNotRebuildTransferUrl, ref string resultUrl, bool isWebPort = false)
        {
            // Only the local copy of the host is normalized. The Contains test therefore uses the
            // slash-terminated form; an empty host matches any URL, because Contains("") is true.
            if (cloudServiceHost.Length > 0 && !cloudServiceHost.EndsWith("/"))
            {
                cloudServiceHost = cloudServiceHost + "/";
            }
            //非私有化时，并且没有配置关闭重构URL
            if (!isPrivateCloud && !isNotRebuildTransferUrl && resultUrl.Contains(cloudServiceHost))
            {
                // Rewriting happens only outside a private cloud, when it is not switched off, and
                // when the URL points at the host. In every other case resultUrl is left
                // unchanged.
                resultUrl = RebuildUrlHelper.RebuildUrl(ctx, cloudServiceHost,
                    appId, resultUrl, isWebPort);
            }
        }

        public static string GetUrlToAddDbidParams(Context ctx, string url)
        {
            var oldUrl = ObjectUtils.GetString(url);
           
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(oldUrl))
            {
                return url;
            }

            // Same substring test and separator choice as in GetUrlToAddDBId, with acctid set to
            // ctx.DBId.
            if (!oldUrl.Contains("acctid"))
            {
                if (oldUrl.Contains("?"))
                {
                    oldUrl += $"&acctid={ctx.DBId}";
                }
                else
                {
                    oldUrl += $"?acctid={ctx.DBId}";
                }
            }

            return oldUrl;
        }

        public static string GetUrlToAddOpentypeParams(string url, string openType = "111")
        {
            var oldUrl = ObjectUtils.GetString(url);

            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(oldUrl))
            {
                return url;
            }

            // opentype is added only when absent, with the caller's value or the default.
            if (!oldUrl.Contains("opentype"))
            {
                if (oldUrl.Contains("?"))
                {
                    oldUrl += $"&opentype={openType}";
                }
                else
                {
                    oldUrl += $"?opentype={openType}";
                }
            }

            return oldUrl;
        }
       
    }
}
