/*
 * Stores a warning's merged and detail messages, then pushes one simple-text notice per merged
 * message to the message center. Send calls Save first. Save truncates and saves each merged
 * message's detail messages, copies each detail's ID onto its message item, mobile message and
 * mobile row, bulk-inserts the mobile rows, and finally saves all merged messages.
 * SendToMessageCenter then reads each merged message's Id as the link key, so it must run after
 * Save. Both business-info objects are loaded on first use and cached for the life of the
 * instance.
 */
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Warn;
using Kingdee.BOS.Core.Warn.Enums;
using Kingdee.BOS.Core.Warn.Message;
using Kingdee.BOS.MessageCenter.Contracts;
using Kingdee.BOS.MessageCenter.Model;
using Kingdee.BOS.Resource;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;

namespace Kingdee.BOS.App.Core.Warn.Channel
{
    /// <summary>
    /// 普通消息通道
    /// </summary>
    public class NomalWarnMessageChannel : IWarnMessageChannel
    {
        #region 成员变量
        /// <summary>
        /// Cached metadata for the merged-message form; null until MergeMessageBusinessInfo is
        /// first read.
        /// </summary>
        private BusinessInfo _mergeMessageBusinessInfo = null;
        /// <summary>
        /// Cached metadata for the detail-message form; null until MessageDetialBusinessInfo is
        /// first read.
        /// </summary>
        private BusinessInfo _messageDetialBusinessInfo=null;
        #endregion

        #region 属性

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
        /// 合并消息业务对象
        /// </summary>
        protected BusinessInfo MergeMessageBusinessInfo
        {
            get
            {
                // Loaded once per channel instance; a channel made by the factory starts with an
                // empty cache.
                if (_mergeMessageBusinessInfo == null)
                {
                    _mergeMessageBusinessInfo = WarnParserHelper.GetFormMetadataBusinessInfo(Context, "BAS_WARNMERGEMESSAGE");
                }
                return _mergeMessageBusinessInfo;
            }
        }

        /// <summary>
        /// 消息明细业务对象
        /// </summary>
        protected BusinessInfo MessageDetialBusinessInfo
        {
            get
            {
                if (_messageDetialBusinessInfo == null)
                {
                    _messageDetialBusinessInfo = WarnParserHelper.GetFormMetadataBusinessInfo(Context, "BAS_WARNINSIDEMESSAGE");
                }
                return _messageDetialBusinessInfo;
            }
        }

        /// <summary>
        /// 消息解析上下文
        /// </summary>
        public ParsingContext ParsingContext { get; private set; }

        /// <summary>
        /// 迅通消息处理器
        /// </summary>
        public XunTongMessageHanlder XunTongMessageHanlder { get; set; }

        #endregion

        #region 构造函数
        public NomalWarnMessageChannel(ParsingContext parsingContext)
        {
            ParsingContext = parsingContext;
            WarnMessage message = ParsingContext.WarnMessage;
        }

        #endregion

        #region interface

        /// <summary>
        /// 发送消息
        /// </summary>
        /// <param name="ctx">当前环境变量</param>
        /// <param name="warnMessage">要发送的消息</param>
        public ResultInfo<WarnEnums.ExecuteStatus> Send(Kingdee.BOS.Context ctx, WarnMessage warnMessage)
        {
            // The result is fixed at success; neither Save nor SendToMessageCenter changes it, and
            // message-center errors are logged rather than reported.
            var result = new ResultInfo<WarnEnums.ExecuteStatus>() { Successful = true, Result = WarnEnums.ExecuteStatus.Successful };
            SendWarnMessageCollection sendWarnMessageCollection = warnMessage.SendWarnMessageCollection;
            // Save must come first: the push links to each merged message by its Id, which is read
            // after the save.
            Save(sendWarnMessageCollection);
            SendToMessageCenter(ctx,warnMessage, sendWarnMessageCollection);
            return result;
        }

        #endregion

        #region protected method

        /// <summary>
        /// 保存消息到数据库
        /// </summary>
        protected void Save( SendWarnMessageCollection sendWarnMessageCollection)
        {
            WarnMessage warnMessage = ParsingContext.WarnMessage;
            var languages = Context.SysLanguages;
            foreach (var item in sendWarnMessageCollection)
            {
                List<SendDetialWarnMessage> detialMessages = item.SendDetialMessages;
                //详情消息不为空时，保存消息到BAS_WARNINSIDEMESSAGE
                if (detialMessages.Count > 0)
                {
                    // Titles and contents are cut to 200 and 500 characters per language before
                    // saving.
                    DetailMsgSubstring(detialMessages);
                    ServiceHelper.GetService<ISaveService>().Save(this.Context, this.MessageDetialBusinessInfo, detialMessages.ToArray());
                }
                foreach (var detailMsg in detialMessages)
                {
                    // The detail's ID is read after the save call. Copying it to the message item
                    // lets the display and card channels fill FidMsgID from MessageDetialPKId, and
                    // the mobile message and mobile row get the same ID so they point to this
                    // detail.
                    var pkValue = detailMsg["ID"].ToString();
                    detailMsg.WarnMessageItem.MessageDetialPKId = pkValue;
                    if (detailMsg.WarnMessageItem.MobileMessage != null)
                    {
                        detailMsg.WarnMessageItem.MobileMessage.Id = pkValue;
                    }
                    if (detailMsg.MobileMessage != null)
                    {
                        detailMsg.MobileMessage["FID"] = pkValue;
                    }
                }
                // Mobile rows go into the table in one bulk call, each row already carrying the
                // FID set above; null or empty tables are skipped.
                if (item.SendMoblieMessages != null && item.SendMoblieMessages.Rows.Count > 0)
                {
                    var sql = "INSERT INTO T_BAS_WARNMOBILEMESSAGE(FID,FTITLE,FCONTENT,FFORMATVALUE) VALUES (@FID,@FTITLE,@FCONTENT,@FFORMATVALUE)";
                    Kingdee.BOS.App.Data.DBUtils.BulkInserts(this.Context, sql, string.Empty, item.SendMoblieMessages);
                }
            }
            //合并消息不为空时，保存消息到BAS_WARNMERGEMESSAGE
            if (sendWarnMessageCollection.Count > 0)
            {
                // Merged messages are saved in one call after all their details; an empty
                // collection saves nothing.
                ServiceHelper.GetService<ISaveService>().Save(this.Context, this.MergeMessageBusinessInfo, sendWarnMessageCollection.ToArray());
            }
        }

        /// <summary>
        /// 截取详情消息到最大长度
        /// </summary>
        private void DetailMsgSubstring(List<SendDetialWarnMessage> detialMessages)
        {
            // Replaces each detail's title and content locale values with truncated copies; an
            // entry whose field is not a LocaleValue is left alone.
            foreach (var item in detialMessages)
            {
                var contentLocales = item["FContent_L"] as LocaleValue;
                var titleLocales = item["FTitle_L"] as LocaleValue;
                if (contentLocales != null)
                {
                    contentLocales = SubString(contentLocales, 500);
                    item["FContent_L"] = contentLocales;
                }

                if (titleLocales != null)
                {
                    titleLocales = SubString(titleLocales, 200);
                    item["FTitle_L"] = titleLocales;
                }
            }
        }

        /// <summary>
        /// 按长度截取多语言文本
        /// </summary>
        private LocaleValue SubString(LocaleValue localeValue, int maxLength)
        {
            // Builds a new LocaleValue rather than editing the input. Values longer than maxLength
            // keep maxLength-3 characters plus three dots, so the result is exactly maxLength.
            // With maxLength 500, a 520-character text becomes 497 characters plus "..." for 500.
            // Null values and values at or under the limit are copied unchanged.
            var newLocales = new LocaleValue();
            foreach (var locale in localeValue)
            {
                var value = locale.Value;
                if (value != null && value.Length > maxLength)
                {
                    value = value.Substring(0, maxLength-3) + "...";
                }
                newLocales[locale.Key] = value;
            }
            return newLocales;
        }


        /// <summary>
        /// 发消息到消息中心
        /// </summary>
        private void SendToMessageCenter(Kingdee.BOS.Context ctx,WarnMessage warnMessage, SendWarnMessageCollection sendWarnMessageCollection)
        {
            try
            {
                // Nothing is pushed unless the warning has at least one user message. Each merged
                // message then goes to its single UserId, with the merged title as content and its
                // Id as the link key.
                if (warnMessage != null && warnMessage.UserWarnMessageCollection != null && warnMessage.UserWarnMessageCollection.Count > 0)
                {
                    foreach (var item in sendWarnMessageCollection)
                    {
                        var title = ResManager.LoadKDString("监控消息","0151515155404000023597",SubSystemType.BOSSERVICE);
                        var simpleTextMsgContent = (LocaleValue)item["FMERGETITLE_L"];
                        var userId = item.UserId;
                        var pkId = ObjectUtils.GetString(item["Id"]);
                        SimpleTextMessageSendInfo simpleTextMsgSendInfo = new SimpleTextMessageSendInfo();
                        simpleTextMsgSendInfo.MsgType = (int)MessageType.SimpleText;
                        //消息等级
                        SetMessageLevel(item, simpleTextMsgSendInfo);
                        //内容渠道:消息中心、轻应用
                        List<int> channels = new List<int> { };
                        // Each notice is delivered both to the in-product message center and to
                        // the light app.
                        channels.Add((int)MessageChannel.Inner);
                        channels.Add((int)MessageChannel.LightApp);
                        simpleTextMsgSendInfo.Channels = channels.ToArray();
                        // Sent in the administrator's name.
                        simpleTextMsgSendInfo.SenderId = FormConst.AdministratorID;
                        simpleTextMsgSendInfo.ReceiverIds = new long[] { userId };
                        simpleTextMsgSendInfo.LinkPKId = pkId;
                        simpleTextMsgSendInfo.SourceNumber = "MonitorMessage";
                        simpleTextMsgSendInfo.Title = title;
                        simpleTextMsgSendInfo.Content = (string)simpleTextMsgContent;
                        //自定义消息样式值
                        simpleTextMsgSendInfo.MsgSettingId = "62e7782797cbaa";
                        //推送消息
                        IMessageSendService messageSendService = MessageCenter.Contracts.ServiceFactory.GetMessageSendService(ctx);
                        messageSendService.SendSimpleTextMessage(Context, simpleTextMsgSendInfo);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception ends the loop, so later users in the collection get no notice; the
                // exception is only logged, and Send still returns success.
                Log.Logger.Error("BAS", "监控消息发送到消息平台异常：" + ex.Message, ex);
            }
        }

        private void SetMessageLevel(SendWarnMessage sendWarnMessage, SimpleTextMessageSendInfo simpleTextMsgSendInfo)
        {
            // Maps the stored warning level to a message level: "0" is low, "1" mid, "2" high, and
            // any other string falls back to low.
            string messageLevel = ObjectUtils.GetString(sendWarnMessage["FWARNLEVEL"]);
            switch (messageLevel)
            {
                case "0":
                    simpleTextMsgSendInfo.Level = (int)MessageLevel.Low;
                    break;
                case "1":
                    simpleTextMsgSendInfo.Level = (int)MessageLevel.Mid;
                    break;
                case "2":
                    simpleTextMsgSendInfo.Level = (int)MessageLevel.High;
                    break;
                default:
                    simpleTextMsgSendInfo.Level = (int)MessageLevel.Low;
                    break;
            }
        }
        #endregion
    }
}
