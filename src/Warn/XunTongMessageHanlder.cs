/*
 * Sends warning messages to a single user through the XunTong service, either as a linked single
 * message or as plain text. Create picks the public-account credentials. Codes carried on the
 * warning message take priority and keep link mode on; otherwise the account loaded by
 * WarnLightAppService is used and link mode is turned off. SendXuntongMessage then chooses the
 * message type from IsLinkUrl, and CreateMessageLinkUrl builds the link that the linked form
 * points to.
 */
using Kingdee.BOS.App.Core.Warn.LightApp;
using Kingdee.BOS.App.Core.Warn.XunTongHanlder;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts.Messages;
using Kingdee.BOS.Core.Warn.Message;
using Kingdee.BOS.Log;
using Kingdee.BOS.Msg;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;
using System;
using XunTongMessage = Kingdee.BOS.App.Core.Warn.XunTongHanlder.XunTongMessage;

namespace Kingdee.BOS.App.Core.Warn
{
    [Obsolete("replace with XunTongMessageLinkHanlder")]
    public class XunTongMessageHanlder : IXunTongMessageHanlder
    {
        public string MobilePubAcctCode { get; set; }

        public string MobilePubAcctPrivateKey { get; set; }

        public string MobileCustomLightAppUrl { get; set; }

        /// <summary>
        /// True sends a titled single message with a link URL; false sends plain text. The
        /// constructor sets it to true, and Create clears it on its fallback paths.
        /// </summary>
        public bool IsLinkUrl { get; set; }

        public XunTongMessageHanlder(string mobilePubAcctCode, string mobilePubAcctPrivateKey, string mobileCustomLightAppUrl)
        {
            this.MobilePubAcctCode = mobilePubAcctCode;
            this.MobilePubAcctPrivateKey = mobilePubAcctPrivateKey;
            this.MobileCustomLightAppUrl = mobileCustomLightAppUrl;
            this.IsLinkUrl = true;
        }

        public void SendXuntongMessage(Context ctx, XunTongMessage xunTongMessage)
        {
            // Unpacks the message object's fields into the overload below.
            this.SendXuntongMessage(ctx, xunTongMessage.UserId, xunTongMessage.Title, xunTongMessage.Content, xunTongMessage.MsgLinkUrl);
        }

        public void SendXuntongMessage(Context ctx, long userId, string msgTitle, string content, string msgLinkUrl = "")
        {
            // Any exception from the service lookup or the send is logged and swallowed, so the
            // caller is never told that a send failed.
            try
            {
                string userIdText = userId.ToString();
                if (!string.IsNullOrWhiteSpace(userIdText))
                {
                    // In link mode, a blank light-app URL stops the send with only an info log.
                    // Plain-text mode does not need that URL.
                    if (this.IsLinkUrl && string.IsNullOrWhiteSpace(this.MobileCustomLightAppUrl))
                    {
                        Logger.Info("BOSXT", "can not send xun tong message beacuse MobileCustomLightAppUrl is Empty");
                    }
                    else
                    {
                        WarnParserHelper.Debug("send xun tong message.userid:{0},content:{1}.link url:{2}.", userIdText, content, msgLinkUrl);
                        IXunTongService service = ServiceHelper.GetService<IXunTongService>();
                        // Minute-precision local time, stamped only on the linked message.
                        string sendTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
                        if (!this.IsLinkUrl)
                        {
                            // The plain-text form carries the summary and body but no title, date
                            // or link.
                            service.AnsySendPlainTextMessage(ctx, new XTPlainTextMessage
                            {
                                msgSource = "BOS_Warn",
                                msgSummary = msgTitle,
                                AppId = "",
                                IsOpenUser = false,
                                PubAcctCode = this.MobilePubAcctCode,
                                PubAcctKey = this.MobilePubAcctPrivateKey,
                                Text = content,
                                Users = new System.Collections.Generic.List<string> { userIdText }
                            }, "YOUR_TEXT_APP_ID");
                        }
                        else
                        {
                            service.AnsySendSingleMessage(ctx, new XTSingleTextMessage
                            {
                                msgSource = "BOS_Warn",
                                msgSummary = msgTitle,
                                AppId = "YOUR_LINK_APP_ID",
                                Date = sendTime,
                                IsOpenUser = false,
                                PubAcctCode = this.MobilePubAcctCode,
                                PubAcctKey = this.MobilePubAcctPrivateKey,
                                Text = content,
                                Title = msgTitle,
                                Url = msgLinkUrl,
                                Users = new System.Collections.Generic.List<string> { userIdText }
                            }, "YOUR_LINK_APP_ID");
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.Error("BOS", exception.Message, exception);
            }
        }

        /// <summary>
        /// Turns backslashes into forward slashes, trims one slash from a trailing double slash,
        /// then appends the two query values. For example, base app\warn// becomes app/warn/, and
        /// with ids 12 and 34 the result is app/warn/?ap0=12&amp;ap1=34. A blank base returns an
        /// empty string.
        /// </summary>
        public static string CreateMessageLinkUrl(string mobileCustomLightAppUrl, string msgMegerId, string warnObject)
        {
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(mobileCustomLightAppUrl))
            {
                return string.Empty;
            }
            string querySeparator = "?";
            string uriString = mobileCustomLightAppUrl;
            uriString = uriString.Replace(@"\", "/");
            if (uriString.EndsWith(@"//"))
            {
                uriString = uriString.Substring(0, uriString.Length - 1);
            }
            return (uriString + querySeparator + string.Format("ap0={0}&ap1={1}", msgMegerId, warnObject));
        }

        /// <summary>
        /// Always returns a handler. When the warning message carries both code and key, those are
        /// used in link mode. Otherwise the stored public account's AccountID and AccountKey are
        /// used in plain-text mode. If that account is absent or either value is blank, the handler
        /// gets empty credentials, still in plain-text mode, and SendXuntongMessage will still
        /// attempt sends with them.
        /// </summary>
        public static XunTongMessageHanlder Create(Context ctx, WarnMessage warnMessage)
        {
            XunTongMessageHanlder handler = null;
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(warnMessage.MobilePubAcctCode) && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(warnMessage.MobilePubAcctPrivateKey))
            {
                handler = new XunTongMessageHanlder(warnMessage.MobilePubAcctCode, warnMessage.MobilePubAcctPrivateKey, warnMessage.MobileCustomLightAppUrl);
                Logger.Info("BOSXT", " create xuntong messasge old hanlder.");
            }
            else
            {
                DynamicObject pubAcct = new WarnLightAppService().LoadPubAccount(ctx);
                if ((pubAcct != null) && (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(pubAcct["AccountID"]) && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(pubAcct["AccountKey"])))
                {
                    handler = new XunTongMessageHanlder(pubAcct["AccountID"].ToString(), pubAcct["AccountKey"].ToString(), warnMessage.MobileCustomLightAppUrl);
                    handler.IsLinkUrl = false;
                    Logger.Info("BOSXT", " create xuntong messasge new hanlder.");
                }
                else
                {
                    handler = new XunTongMessageHanlder(string.Empty, string.Empty, warnMessage.MobileCustomLightAppUrl);
                    handler.IsLinkUrl = false;
                    Logger.Info("BOSXT", "can not create xuntong messasge hanlder.the publicaccount is empty.");
                }
            }
            return handler;
        }
    }
}
