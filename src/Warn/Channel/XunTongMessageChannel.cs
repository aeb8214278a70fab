/*
 * Pushes one message through a handler for each merged message that has items, when the warning
 * asks for mobile messages. The handler comes from a factory; if none can be created, the skip is
 * logged and Send returns success with nothing sent. Each message carries the warning name as
 * title and the merged title as content. Its link is built from the handler's light app URL, the
 * merged message Id and the warning object, and it carries the summary ID of the user's first
 * light app message when one exists.
 */
using Kingdee.BOS.App.Core.Warn.XunTongHanlder;
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Warn;
using Kingdee.BOS.Core.Warn.Enums;
using Kingdee.BOS.Core.Warn.Message;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core.Warn.Channel
{
    /// <summary>
    /// 迅通消息通道
    /// </summary>
    public class XunTongMessageChannel : IWarnMessageChannel
    {
        #region 环境变量


        /// <summary>
        /// 环境变量上下文
        /// </summary>
        public Kingdee.BOS.Context Context
        {
            get
            {
                return ParsingContext.Context;
            }
        }

        /// <summary>
        /// 消息解析上下文
        /// </summary>
        public ParsingContext ParsingContext { get; private set; }
        #endregion

        #region 构造
        /// <summary>
        /// 构造
        /// </summary>
        public XunTongMessageChannel(ParsingContext parsingContext)
        {
            ParsingContext = parsingContext;
            WarnMessage message = ParsingContext.WarnMessage;
        }
        #endregion

        #region 接口方法

        /// <summary>
        /// 发送消息
        /// </summary>
        public ResultInfo<WarnEnums.ExecuteStatus> Send(Kingdee.BOS.Context ctx, WarnMessage warnMessage)
        {
            var result = new ResultInfo<WarnEnums.ExecuteStatus>() { Successful = true, Result = WarnEnums.ExecuteStatus.Successful };
            SendWarnMessageCollection sendWarnMessageCollection = warnMessage.SendWarnMessageCollection;

            // A null handler ends the send early; it is logged at info level and still reported as
            // success.
            var xuntongMsgHanlder = XunTongMessageHanlderFactory.Create(ctx, warnMessage);
            if (xuntongMsgHanlder == null)
            {
               Logger.Info("BOSWARN", "can not create xuntong messasge hanlder.skip send message xuntong.");
                return result;
            }
            foreach (var item in sendWarnMessageCollection)
            {
                // IsSendMobileMessage belongs to the warning message as a whole, so when it is
                // false no message in the loop is sent.
                if (item.WarnMessageItems.Count > 0 && warnMessage.IsSendMobileMessage)
                {
                    var title = this.ParsingContext.WarnSchedule.WarnName;
                    var titleLocale = item["FMergeTitle_L"] as LocaleValue;
                    string text = string.Empty;
                    // Same text rule as the enterprise-chat channel: the locale ToString, the 2052
                    // entry when _warnXunTongMsLCID is "2052", or else the plain FMergeTitle.
                    if (titleLocale != null)
                    {
                        text = titleLocale.ToString();
                        if (Kingdee.BOS.KDConfiguration.Current.GetAppSettingItemValue("_warnXunTongMsLCID") == "2052")
                        {
                            text = titleLocale[2052];
                        }
                    }
                    else
                    {
                        text = item["FMergeTitle"] as string;
                    }
                    string lightAppMessageId = string.Empty;
                    // Looks up this user's first light app message; if there is none, the ID stays
                    // empty.
                    var lightMessage = warnMessage.SendLightAppMessageCollection.GetFirstOrDefaultAppMessage(item.UserId);
                    if (lightMessage != null)
                    {
                        lightAppMessageId = lightMessage.UserSummaryId;
                    }

                    var msgLinkUrl = XunTongMessageHanlder.CreateMessageLinkUrl(xuntongMsgHanlder.MobileCustomLightAppUrl,item.Id, ParsingContext.WarnSchedule.WarnObject);
                    var model = new XunTongHanlder.XunTongMessage
                    {                        
                        Content = text,                        
                        UserId = item.UserId,
                        Title = title,
                        MsgLinkUrl = msgLinkUrl,
                        LightAppMessageId = lightAppMessageId
                    };
                    // Sent with this channel's own context rather than the ctx passed to Send.
                    xuntongMsgHanlder.SendXuntongMessage(this.Context,model);
                }
            }

            return result;
        }

      
        #endregion
    }
}
