/*
 * Builds and sends XunTong push messages for business warnings. A factory picks one of two handler
 * types according to the _warn_xuntong_msg_hanlder setting. It takes public account credentials
 * from the warning message first, then from the stored public account, and falls back to empty
 * credentials. The link handler either sends a warn-app link message, or, for stored accounts,
 * builds a light-app URL from the cloud service host and message id and sends either a linked or a
 * plain text message.
 */
using Kingdee.BOS.Core.Warn.LlightApp;
using Kingdee.BOS.Util;
using Kingdee.BOS.Log;
using Kingdee.BOS.Msg;
using Kingdee.BOS.Contracts.Messages;
using Kingdee.BOS.App.Core.Warn.LightApp;
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.App.Core.Warn.XunTongHanlder
{
    /// <summary>
    /// Input for one send: the target user id, the title and content, and either a ready link URL
    /// or a light-app message id used to build one.
    /// </summary>
    public class XunTongMessage
    {
        public long UserId { get; set; }

        public string Title { get; set; }

        public string Content { get; set; }

        public string MsgLinkUrl { get; set; }

        public string LightAppMessageId { get; set; }

        public string LightAppUrl { get; set; }
    }

    public class XunTongMessageHanlderFactory
    {
        /// <summary>
        /// Only the exact value "V1" selects the older handler; any other value, or a missing
        /// setting, uses the link handler.
        /// </summary>
        public static IXunTongMessageHanlder Create(Context ctx, Kingdee.BOS.Core.Warn.Message.WarnMessage warnMessage)
        {
            if (KDConfiguration.Current.GetAppSettingItemValue("_warn_xuntong_msg_hanlder") == "V1")
            {
                return CreateOld(ctx, warnMessage);
            }
            else
            {
                return CreateLink(ctx, warnMessage);
            }
        }

        /// <summary>
        /// Credentials on the warning message take priority and leave IsLinkUrl true. Otherwise the
        /// stored public account is used with IsLinkUrl false and the cloud service host taken from
        /// system parameters. Every branch assigns a handler, so the result is non-null even when
        /// no account exists; in that case its credentials are empty.
        /// </summary>
        private static IXunTongMessageHanlder CreateLink(Context ctx, Kingdee.BOS.Core.Warn.Message.WarnMessage warnMessage)
        {
            XunTongMessageLinkHanlder xunTongMessageHanlder = null;
            //固定帐号配置，优先使用
            if (!warnMessage.MobilePubAcctCode.IsNullOrEmptyOrWhiteSpace() && !warnMessage.MobilePubAcctPrivateKey.IsNullOrEmptyOrWhiteSpace())
            {
                xunTongMessageHanlder = new XunTongMessageLinkHanlder(warnMessage.MobilePubAcctCode, warnMessage.MobilePubAcctPrivateKey, warnMessage.MobileCustomLightAppUrl);
                Logger.Info("BOSXT", " create xuntong messasge old hanlder.");
            }
            else
            {
                string cloudServiceHost = string.Empty;
                SystemParameterService systemParameterService = new SystemParameterService();
                var xunTongConfig = systemParameterService.Load(ctx, 0L, 0L, "BOS_XunTongConfig", 0L, true);
                // The host is read only if the parameter object has an FCloudServiceHost property.
                // Otherwise it stays empty, and CreateLightAppUrl then returns an empty link.
                if (xunTongConfig != null && xunTongConfig.DynamicObjectType != null && xunTongConfig.DynamicObjectType.Properties != null && xunTongConfig.DynamicObjectType.Properties.ContainsKey("FCloudServiceHost"))
                {
                    cloudServiceHost = (xunTongConfig["FCloudServiceHost"] ?? "").ToString();
                }
                WarnLightAppService warnLightAppService = new WarnLightAppService();
                var dynaObj = warnLightAppService.LoadPubAccount(ctx);
                if (dynaObj != null && !dynaObj["AccountID"].IsNullOrEmptyOrWhiteSpace() && !dynaObj["AccountKey"].IsNullOrEmptyOrWhiteSpace())
                {
                    xunTongMessageHanlder = new XunTongMessageLinkHanlder(dynaObj["AccountID"].ToString(), dynaObj["AccountKey"].ToString(), warnMessage.MobileCustomLightAppUrl);
                    xunTongMessageHanlder.IsLinkUrl = false;
                    xunTongMessageHanlder.CloudServiceHost = cloudServiceHost;

                    Logger.Info("BOSXT", " create xuntong messasge new hanlder.");
                }
                else
                {
                    xunTongMessageHanlder = new XunTongMessageLinkHanlder(string.Empty, string.Empty, warnMessage.MobileCustomLightAppUrl);
                    xunTongMessageHanlder.IsLinkUrl = false;
                    xunTongMessageHanlder.CloudServiceHost = cloudServiceHost;

                    Logger.Info("BOSXT", "can not create xuntong messasge hanlder.the publicaccount is empty.");

                }
            }
            return xunTongMessageHanlder;
        }

        /// <summary>
        /// Uses the same credential priority as CreateLink but builds an XunTongMessageHanlder and
        /// sets no cloud service host.
        /// </summary>
        private static XunTongMessageHanlder CreateOld(Context ctx, Kingdee.BOS.Core.Warn.Message.WarnMessage warnMessage)
        {
            XunTongMessageHanlder xunTongMessageHanlder = null;
            //固定帐号配置，优先使用
            if (!warnMessage.MobilePubAcctCode.IsNullOrEmptyOrWhiteSpace() && !warnMessage.MobilePubAcctPrivateKey.IsNullOrEmptyOrWhiteSpace())
            {
                xunTongMessageHanlder = new XunTongMessageHanlder(warnMessage.MobilePubAcctCode, warnMessage.MobilePubAcctPrivateKey, warnMessage.MobileCustomLightAppUrl);
                Logger.Info("BOSXT", " create xuntong messasge old hanlder.");
            }
            else
            {
                WarnLightAppService warnLightAppService = new WarnLightAppService();
                var dynaObj = warnLightAppService.LoadPubAccount(ctx);
                if (dynaObj != null && !dynaObj["AccountID"].IsNullOrEmptyOrWhiteSpace() && !dynaObj["AccountKey"].IsNullOrEmptyOrWhiteSpace())
                {
                    xunTongMessageHanlder = new XunTongMessageHanlder(dynaObj["AccountID"].ToString(), dynaObj["AccountKey"].ToString(), warnMessage.MobileCustomLightAppUrl);
                    xunTongMessageHanlder.IsLinkUrl = false;

                    Logger.Info("BOSXT", " create xuntong messasge new hanlder.");
                }
                else
                {
                    xunTongMessageHanlder = new XunTongMessageHanlder(string.Empty, string.Empty, warnMessage.MobileCustomLightAppUrl);
                    xunTongMessageHanlder.IsLinkUrl = false;

                    Logger.Info("BOSXT", "can not create xuntong messasge hanlder.the publicaccount is empty.");

                }
            }
            return xunTongMessageHanlder;
        }
    }

    /// <summary>
    /// Sends one warning message per call with the account code and key given at construction.
    /// IsLinkUrl chooses between sending the caller's link and building a light-app URL.
    /// </summary>
    public class XunTongMessageLinkHanlder : IXunTongMessageHanlder
    {
        public string MobilePubAcctCode { get; set; }

        public string MobilePubAcctPrivateKey { get; set; }

        public string MobileCustomLightAppUrl { get; set; }

        public bool IsLinkUrl { get; set; }

        public string CloudServiceHost { get; set; }

        public XunTongMessageLinkHanlder(string mobilePubAcctCode, string mobilePubAcctPrivateKey, string mobileCustomLightAppUrl)
        {
            MobilePubAcctCode = mobilePubAcctCode;
            MobilePubAcctPrivateKey = mobilePubAcctPrivateKey;
            MobileCustomLightAppUrl = mobileCustomLightAppUrl;
            // Link mode is the default; the factory switches it off when it uses the stored public
            // account.
            IsLinkUrl = true;
        }

        /// <summary>
        /// Exceptions thrown while sending are logged and not rethrown, so callers receive no
        /// failure signal.
        /// </summary>
        public void SendXuntongMessage(Kingdee.BOS.Context ctx, XunTongMessage xunTongMessage)
        {
            long userId = xunTongMessage.UserId;
            string title = xunTongMessage.Title;
            string content = xunTongMessage.Content;
            string msgLinkUrl = xunTongMessage.MsgLinkUrl;
            string toPersonIds = userId.ToString();
            try
            {
                if (string.IsNullOrWhiteSpace(toPersonIds))
                {
                    return;
                }
                // In link mode, an empty custom light-app URL stops the send with an info log,
                // even though the message itself links to MsgLinkUrl.
                if (IsLinkUrl && string.IsNullOrWhiteSpace(MobileCustomLightAppUrl))
                {
                    Logger.Info("BOSXT", "can not send xun tong message beacuse MobileCustomLightAppUrl is Empty");
                    return;
                }

                WarnParserHelper.Debug("send xun tong message.userid:{0},content:{1}.link url:{2}.", toPersonIds, content, msgLinkUrl);
                IXunTongService xTService = ServiceHelper.GetService<IXunTongService>();

                string formatTitle = title;
                string datetime = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
                // Outside link mode, the caller's MsgLinkUrl is replaced by a built light-app URL.
                // If a URL is built, a linked single message is sent. If none can be built,
                // because the host or message id is missing, a plain text message is sent instead.
                // Both go out under XT_LIGHT_APP_ID.
                if (!IsLinkUrl)
                {
                    msgLinkUrl = CreateLightAppUrl(xunTongMessage);
                    if (StringUtils.IsEmpty(msgLinkUrl))
                    {
                        xTService.AnsySendPlainTextMessage(ctx, new XTPlainTextMessage()
                        {
                            msgSource = "BOS_Warn",
                            msgSummary = title,
                            AppId = "XT_LIGHT_APP_ID",
                            IsOpenUser = false,
                            PubAcctCode = MobilePubAcctCode,
                            PubAcctKey = MobilePubAcctPrivateKey,
                            Text = content,
                            Users = new List<string>() { toPersonIds }
                        }, "XT_LIGHT_APP_ID");

                    }
                    else
                    {
                        xTService.AnsySendSingleMessage(ctx, new XTSingleTextMessage()
                        {
                            msgSource = "BOS_Warn",
                            msgSummary = title,
                            AppId = "XT_LIGHT_APP_ID",
                            IsOpenUser = false,
                            PubAcctCode = MobilePubAcctCode,
                            PubAcctKey = MobilePubAcctPrivateKey,
                            Text = content,
                            Url = msgLinkUrl,
                            Title = title,
                            Users = new List<string>() { toPersonIds }
                        }, "XT_LIGHT_APP_ID");
                    }
                }
                else
                {
                    // Link mode sends under XT_WARN_APP_ID, stamps the current server time to the
                    // minute as Date, and links to the message's own MsgLinkUrl.
                    xTService.AnsySendSingleMessage(ctx, new XTSingleTextMessage()
                    {
                        msgSource = "BOS_Warn",
                        msgSummary = title,
                        AppId = "XT_WARN_APP_ID",
                        Date = datetime,
                        IsOpenUser = false,
                        PubAcctCode = MobilePubAcctCode,
                        PubAcctKey = MobilePubAcctPrivateKey,
                        Text = content,
                        Title = formatTitle,
                        Url = msgLinkUrl,
                        Users = new List<string>() { toPersonIds }
                    }, "XT_WARN_APP_ID");
                }
            }
            catch (Exception ex)
            {
                Logger.Error("BOS", ex.Message, ex);
            }
        }

        /// <summary>
        /// Requires both CloudServiceHost and LightAppMessageId; if either is empty, it returns an
        /// empty string. Trailing slashes or backslashes are trimmed from the host, so a host
        /// ending in "/" and id 42 yield the host, one slash, then
        /// LightApps/BAS/warn/WarnLightAppMsg.html?md=1&amp;wmsgid=42.
        /// </summary>
        public string CreateLightAppUrl(XunTongMessage xunTongMessage)
        {
            if (!StringUtils.IsEmpty(CloudServiceHost) && !StringUtils.IsEmpty(xunTongMessage.LightAppMessageId))
            {
                return $"{CloudServiceHost.TrimEnd(new char[] { '/', '\\' })}/LightApps/BAS/warn/WarnLightAppMsg.html?md=1&wmsgid={xunTongMessage.LightAppMessageId}";
            }
            return string.Empty;
        }
    }
}
