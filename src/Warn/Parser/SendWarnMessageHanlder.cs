/*
 * Turns the warning messages collected for each user into merged send records: one merged message
 * per user, or one per message group of that user, each carrying detail rows and optional mobile
 * rows. CreateSendMessage is the entry point. It may first regroup the users' messages by the
 * merge title's group items, then builds the collection through CreateSendWarnMessageCollection
 * and CreateUserSendWarnMessage. It writes the result and a mobile title back onto the parsing
 * context's WarnMessage. Merged and detail records are typed by two form metadata objects loaded
 * on first use, and after building, detail messages at the same position across all merged
 * messages share a group id.
 */
using Kingdee.BOS.App.Core.Warn.MergeTitle;
using Kingdee.BOS.BusinessEntity.BusinessFlow;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Warn;
using Kingdee.BOS.Core.Warn.Enums;
using Kingdee.BOS.Core.Warn.Message;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Kingdee.BOS.App.Core.Warn.Parser
{
    public class SendWarnMessageHanlder
    {
        /// <summary>
        /// Caches for form metadata; each is filled on first access by its property below and then
        /// reused for the life of this handler.
        /// </summary>
        private BusinessInfo _mergeMessageBusinessInfo;
        private BusinessInfo _messageDetialBusinessInfo;

        /// <summary>
        /// 上下文
        /// </summary>
        public Context Context
        {
            get { return ParsingContext.Context; }
        }

        /// <summary>
        /// 合并消息体实体元数据
        /// </summary>
        protected BusinessInfo MergeMessageBusinessInfo
        {
            get
            {
                if (_mergeMessageBusinessInfo == null)
                {
                    _mergeMessageBusinessInfo = WarnParserHelper.GetFormMetadataBusinessInfo(Context, "BAS_WARNMERGEMESSAGE");
                }
                return _mergeMessageBusinessInfo;
            }
        }

        /// <summary>
        /// 消息明细元数据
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

        public ParsingContext ParsingContext { get; private set; }

        /// <summary>
        /// 合并消息
        /// </summary>
        public MergeTitleInfo MergeTitleInfo { get; private set; }

        /// <summary>
        /// 不同语种标题
        /// </summary>
        public Dictionary<int, MergeTitleInfo> MergeTitleInfo_L { get; private set; }

        public MessageVariableContianer WarnMessageVariableContianer { get; set; }

        public MergeTitleParser MergeTitleParser { get; set; }

        public SendWarnMessageHanlder(ParsingContext parsingContext)
        {
            this.ParsingContext = parsingContext;
            var warnMessage = this.ParsingContext.WarnMessage;
            this.MergeTitleInfo = this.ParsingContext.MergeTitleInfo;
            // The variable container is assembled from the parsing context, so the merge title
            // parser built from it resolves variables against the same solution data, data source
            // metadata and value reader as the messages.
            this.WarnMessageVariableContianer = new MessageVariableContianer(parsingContext.SolutionVariableValues, this.ParsingContext.AllVariableFieldCollection, this.ParsingContext.WarnSolutionMetadata, this.ParsingContext.WarnDataSourceMetadata, this.ParsingContext.WarnSolutionDynamicData);
            this.WarnMessageVariableContianer.Languaes = this.ParsingContext.Context.SysLanguages;
            this.WarnMessageVariableContianer.VariableValueReader = this.ParsingContext.VariableValueReader;
            this.WarnMessageVariableContianer.WarnSourcePKData = this.ParsingContext.WarnSourcePKData as DynamicDataDictionary;
            this.WarnMessageVariableContianer.WarnDataSourceQueryInfo = this.ParsingContext.WarnDataSourceQueryInfo;
            this.MergeTitleParser = new MergeTitleParser(this.ParsingContext.MegerTitleVariableFieldCollection, this.WarnMessageVariableContianer);

        }

        /// <summary>
        /// When the merge title defines group items, the users' message collection is regrouped
        /// first and the regrouped collection replaces the one on WarnMessage, so later readers see
        /// the grouped form; otherwise it is used as is. The result is stored on
        /// WarnMessage.SendWarnMessageCollection and also returned.
        /// </summary>
        public SendWarnMessageCollection CreateSendMessage()
        {
            var groupItems = this.MergeTitleInfo.GroupItems;
            var sumItem = this.MergeTitleInfo.SumItems;
            var warnMessage = this.ParsingContext.WarnMessage;
            SendWarnMessageCollection sendMesageCollection = null;
            if (groupItems != null && (groupItems.Count) > 0)
            {
                warnMessage.UserWarnMessageCollection = MessageGroupingPorcessor.GroupUserWarnMessageCollection(warnMessage.UserWarnMessageCollection, groupItems, true);
                sendMesageCollection = CreateSendWarnMessageCollection(warnMessage.UserWarnMessageCollection, this.MergeTitleInfo);
            }
            else
            {
                sendMesageCollection = CreateSendWarnMessageCollection(warnMessage.UserWarnMessageCollection, this.MergeTitleInfo);
            }
            this.ParsingContext.WarnMessage.SendWarnMessageCollection = sendMesageCollection;
            // The mobile title is computed after the collection is built, from the whole
            // WarnMessage rather than from one user's items.
            this.ParsingContext.WarnMessage.MobileTitle = MergeTitleParser.GetMergeTitle(warnMessage, MergeTitleInfo);
            return sendMesageCollection;
        }

        /// <summary>
        /// Builds one merged message for each non-empty message group of a user, or, for a user
        /// without groups, one from all of that user's items. Users or groups with no items produce
        /// nothing, which also keeps CreateUserSendWarnMessage from ever receiving an empty list.
        /// </summary>
        protected SendWarnMessageCollection CreateSendWarnMessageCollection(UserWarnMessageCollection userWarnMessageCollection, MergeTitleInfo mergeTitleInfo)
        {
            var sendWarnMessageCollection = new SendWarnMessageCollection();
            //用户消息存放明细消息的分组
            var msgGroupID = System.Guid.NewGuid().ToString().Replace("-", "");
            //明细消息的条数
            int detialMsgCount = 0;
            //自定义(分组分页)统一消息推送
            foreach (var message in userWarnMessageCollection)
            {
                var userWarnMessage = message.Value;
                if (userWarnMessage.WarnMessageGroups != null)
                {
                    foreach (var itemsGroup in userWarnMessage.WarnMessageGroups)
                    {
                        if (itemsGroup.WarnMsgItems.Count < 1)
                        {
                            continue;
                        }
                        var sendWarnMessage = CreateUserSendWarnMessage(userWarnMessage.UserId, itemsGroup.WarnMsgItems, mergeTitleInfo);
                        // Every merged message from this call gets the same id, generated once
                        // above, so messages for different users in one run share it.
                        sendWarnMessage["FUserMsgGroupID"] = msgGroupID;//处理使用该分组ID
                        sendWarnMessageCollection.Add(sendWarnMessage);
                        // Holds the largest group count seen, not a total; it sizes
                        // the shared detail group ids.
                        detialMsgCount = Math.Max(detialMsgCount, itemsGroup.WarnMsgItems.Count);
                    }
                }
                else
                {
                    if (userWarnMessage.GetMessageItems().Count <= 0)
                    {
                        continue;
                    }
                    var sendWarnMessage = CreateUserSendWarnMessage(userWarnMessage.UserId, userWarnMessage.GetMessageItems(), mergeTitleInfo);
                    sendWarnMessage["FUserMsgGroupID"] = msgGroupID;//处理使用该分组ID
                    sendWarnMessageCollection.Add(sendWarnMessage);
                    detialMsgCount = Math.Max(detialMsgCount, userWarnMessage.GetMessageItems().Count);
                }
            }
            // For example, if one user holds 3 items and another 2, detialMsgCount is 3, so three
            // detail group ids are made and the shorter list uses only the first two.
            SetDetailMsgGroupId(sendWarnMessageCollection, detialMsgCount);
            return sendWarnMessageCollection;
        }


        /// <summary>
        /// Builds one merged message for a user from a non-empty item list, plus one detail record
        /// per item and a mobile row for each item that has a mobile message. A new sequential id
        /// goes both into the record's ID and into each item's MessageEntity.MessageId. That must
        /// happen before CreateWarnDetailMessage, which copies MessageId into FMESSAGEID.
        /// </summary>
        protected SendWarnMessage CreateUserSendWarnMessage(long userId, List<WarnMessageItem> warnMessageItems, MergeTitleInfo mergeTitleInfo)
        {
            var warnMessage = this.ParsingContext.WarnMessage;
            var sendWarnMessage = new SendWarnMessage(this.MergeMessageBusinessInfo.GetDynamicObjectType());
            sendWarnMessage.WarnMessageItems = warnMessageItems;
            var itemList = warnMessageItems;
            var sendDetialMessages = new List<SendDetialWarnMessage>();

            MergeTitleResult beHaviorInfo = MergeTitleParser.GetMergeTitleResult(warnMessage, warnMessageItems, mergeTitleInfo);
            LocaleValue mergeTitle_L = beHaviorInfo.Title_L;
            string messageTitle = beHaviorInfo.Title;

            var msgId = Util.SequentialGuid.NewGuid().ToString();
            sendWarnMessage["ID"] = msgId;
            // With multi-language off, the parsed localized title is discarded and replaced by the
            // plain title under the context's single LCID.
            if (!ParsingContext.IsEnableMultiLang)
                mergeTitle_L = new LocaleValue(messageTitle, ParsingContext.LCID);
            // A null localized title, possible only with multi-language on, still yields a
            // single-language title from the plain text in the else branch.
            if (mergeTitle_L != null)
            {
                //旧版本兼容(要支持主语言)
                if (ParsingContext.IsSuportMainLangOld && ParsingContext.LCID == 2052)
                {
                    // In the old main-language mode, and only when LCID is 2052, the plain title
                    // overwrites whatever the localized value held for that LCID.
                    mergeTitle_L[ParsingContext.LCID] = messageTitle;
                }
                sendWarnMessage["FMergeTitle_L"] = mergeTitle_L;
            }
            else
                sendWarnMessage["FMergeTitle_L"] = new LocaleValue(messageTitle, ParsingContext.LCID);
            sendWarnMessage["FRECEIVERID"] = userId;
            // The sender is taken from the first item only; the other items' senders are not read.
            sendWarnMessage["FSENDERID_Id"] = (itemList.First().MessageEntity as MessageEntity).SenderId;
            sendWarnMessage["FCREATETIME"] = DateTime.Now;
            sendWarnMessage["FWARNID"] = (this.ParsingContext.WarnSchedule.WarnId);
            // Stores the highest item level as its integer text, for example items at Notify and
            // at a higher level give the higher level's value.
            sendWarnMessage["FWARNLEVEL"] = (GeMaxtMergeWarnLevel(itemList));
            sendWarnMessage["FSTATUS"] = "0";
            sendWarnMessage["FProcessStatus"] = "0";
            sendWarnMessage.UserId = userId;
            sendWarnMessage.Id = msgId;
            foreach (WarnMessageItem item in itemList)
            {
                (item.MessageEntity as MessageEntity).MessageId = msgId;
                SendDetialWarnMessage sendDetialWarnMessage = CreateWarnDetailMessage(item);
                sendDetialMessages.Add(sendDetialWarnMessage);
            }
            sendWarnMessage.SendDetialMessages = sendDetialMessages;

            // Mobile rows go into a fresh table per merged message; details whose item has no
            // mobile message are skipped and keep MobileMessage unset.
            var moblieMessageCollection = CreateMoblieMessageCollection();
            foreach (var item in sendDetialMessages)
            {
                if (item.WarnMessageItem.MobileMessage == null)
                    continue;
                item.MobileMessage = CreateMobileWarnDetailMessage(item, moblieMessageCollection);
                moblieMessageCollection.Rows.Add(item.MobileMessage);
            }
            sendWarnMessage.SendMoblieMessages = moblieMessageCollection;
            return sendWarnMessage;
        }

        /// <summary>
        /// Localized title and content come from MessageEntity_L when present. With multi-language
        /// off they are rebuilt from the plain MessageEntity text under the single LCID and written
        /// back onto MessageEntity_L, so the item itself is changed as a side effect.
        /// </summary>
        protected SendDetialWarnMessage CreateWarnDetailMessage(WarnMessageItem warnMessageItem)
        {
            var messageEntity = warnMessageItem.MessageEntity as MessageEntity;
            var sendDetialMessage = new SendDetialWarnMessage(this.MessageDetialBusinessInfo.GetDynamicObjectType());
            LocaleValue title_L = warnMessageItem.MessageEntity_L != null ? warnMessageItem.MessageEntity_L.Title : null;
            LocaleValue content_L = warnMessageItem.MessageEntity_L != null ? warnMessageItem.MessageEntity_L.Content : null;
            if (!ParsingContext.IsEnableMultiLang)
            {
                title_L = new LocaleValue(messageEntity.Title, ParsingContext.LCID);
                content_L = new LocaleValue(messageEntity.Content, ParsingContext.LCID);
                if (warnMessageItem.MessageEntity_L != null)
                {
                    warnMessageItem.MessageEntity_L.Title = title_L;
                    warnMessageItem.MessageEntity_L.Content = content_L;
                }
            }
            if (title_L != null)
            {
                //兼容旧格式
                if (ParsingContext.IsSuportMainLangOld)
                {
                    // In the old main-language mode the plain text overwrites the LCID entry;
                    // unlike the merged title, this applies to any LCID, not only 2052.
                    title_L[ParsingContext.LCID] = messageEntity.Title;
                }
                sendDetialMessage["FTitle_L"] = title_L;
            }
            // FTitle_L and FContent_L stay unset when their localized value is null, which happens
            // only with multi-language on and no MessageEntity_L.
            if (content_L != null)
            {
                if (ParsingContext.IsSuportMainLangOld)
                {
                    content_L[ParsingContext.LCID] = messageEntity.Content;
                }
                sendDetialMessage["FContent_L"] = content_L;
            }
            // MessageId was stamped on the entity by CreateUserSendWarnMessage before this call.
            sendDetialMessage["FMESSAGEID"] = messageEntity.MessageId;
            // This runs on the private key-value string and DataKeyValues before DataKeyValues is
            // serialized into FKEYVALUE, so that order must be kept.
            MessageItemKeyValueUtils.AddkeyValueToJson(warnMessageItem.PrivateKeyValueString, warnMessageItem.DataKeyValues);
            sendDetialMessage["FKEYVALUE"] = MessageItemKeyValueUtils.ToJSONString(warnMessageItem.DataKeyValues, false);
            // Stores the enum's integer as text, the same form used for the merged record's
            // FWARNLEVEL.
            sendDetialMessage["FWARNLEVEL"] = (((int)warnMessageItem.Level).ToString());
            sendDetialMessage["FProcessStatus"] = "0";
            sendDetialMessage.WarnMessageItem = warnMessageItem;
            return sendDetialMessage;
        }

        /// <summary>
        /// Fills a new row of the given table without adding it; the caller adds it. Returns null
        /// when the item has no mobile message. FFORMATVALUE holds the mobile message's JSON text,
        /// and FTITLE and FCONTENT get the plain title and content only when that JSON text is
        /// blank; otherwise they are empty strings.
        /// </summary>
        protected DataRow CreateMobileWarnDetailMessage(SendDetialWarnMessage sendDetialWarnMessage, DataTable sendMobileMessageCollection)
        {
            var moblieMessage = sendMobileMessageCollection.NewRow();
            if (sendDetialWarnMessage.WarnMessageItem.MobileMessage == null)
                return null;
            var mobilejObj = sendDetialWarnMessage.WarnMessageItem.MobileMessage.ToJson();
            var jsonStr = mobilejObj.ToJSONString();
            moblieMessage["FTITLE"] = string.IsNullOrWhiteSpace(jsonStr) ? sendDetialWarnMessage.WarnMessageItem.MobileMessage.Title : "";
            moblieMessage["FCONTENT"] = string.IsNullOrWhiteSpace(jsonStr) ? sendDetialWarnMessage.WarnMessageItem.MobileMessage.Content : "";
            moblieMessage["FFORMATVALUE"] = sendDetialWarnMessage.WarnMessageItem.MobileMessage.ToJson().ToJSONString(); ;
            return moblieMessage;
        }


        /// <summary>
        /// Starts at Notify, so an empty list, or items all at or below Notify, gives Notify's
        /// value; otherwise the highest item level wins.
        /// </summary>
        protected string GeMaxtMergeWarnLevel(List<WarnMessageItem> items)
        {
            var maxLevel = WarnEnums.WarnLevel.Notify;
            foreach (WarnMessageItem item in items)
            {
                if (item.Level > maxLevel)
                {
                    maxLevel = item.Level;
                }
            }
            return ((int)maxLevel).ToString();
        }

        /// <summary>
        /// Builds an empty table with four string columns; rows are added later by
        /// CreateUserSendWarnMessage.
        /// </summary>
        protected DataTable CreateMoblieMessageCollection()
        {
            var tble = new DataTable("T_BAS_WARNMOBILEMESSAGE");

            var column = new DataColumn();
            column.DataType = typeof(string);
            column.ColumnName = "FID";
            tble.Columns.Add(column);
            column = new DataColumn();
            column.DataType = typeof(string);
            column.ColumnName = "FTITLE";
            tble.Columns.Add(column);

            column = new DataColumn();
            column.DataType = typeof(string);
            column.ColumnName = "FCONTENT";
            tble.Columns.Add(column);

            column = new DataColumn();
            column.DataType = typeof(string);
            column.ColumnName = "FFORMATVALUE";
            tble.Columns.Add(column);
            return tble;
        }

        /// <summary>
        /// Generates detailMsgCount ids and assigns them by position: the n-th detail of every
        /// merged message gets ids[n], so details at the same position share an id across users.
        /// Because detailMsgCount is the largest detail count, n stays in range. An exception is
        /// logged and swallowed, leaving later details without a group id.
        /// </summary>
        private void SetDetailMsgGroupId(SendWarnMessageCollection sendWarnMessageCollection, int detailMsgCount)
        {
            try
            {
                var ids = new List<string>();
                for (var i = 0; i < detailMsgCount; i++)
                {
                    var id = Guid.NewGuid().ToString().Replace("-", "");
                    ids.Add(id);
                }
                foreach (SendWarnMessage item in sendWarnMessageCollection)
                {
                    var n = 0;
                    foreach (SendDetialWarnMessage detailItem in item.SendDetialMessages)
                    {
                        //明细消息设置分组
                        detailItem["FDetailMsgGroupID"] = ids[n];
                        n++;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("BAS", string.Format("设置明细消息分组ID异常，messsage:{0}", ex.Message), ex);
            }
        }
    }
}
