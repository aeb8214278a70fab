/*
 * Turns a parsed warning's per-user items into merged inbox messages, per-item detail records,
 * mobile message rows and optional XunTong pushes, and records every sent item back on the shared
 * ParsingContext. SendMessage is the entry point: it builds the XunTong handler, optionally
 * regroups the user messages by the merge title's group fields, and then calls
 * CreateSendWarnMessageCollection. That method calls CreateUserSendWarnMessage once per user or
 * group, and saves the merged headers only after all of them exist. Each CreateUserSendWarnMessage
 * call saves its detail rows first, then bulk-inserts mobile rows and pushes one XunTong message.
 * Both form schemas are loaded lazily from metadata and cached for the life of the instance.
 */
using Kingdee.BOS.App.Core.Warn.LightApp;
using Kingdee.BOS.App.Core.Warn.MergeTitle;
using Kingdee.BOS.BusinessEntity.BusinessFlow;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Warn;
using Kingdee.BOS.Core.Warn.Enums;
using Kingdee.BOS.Core.Warn.Message;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Kingdee.BOS.App.Data;

namespace Kingdee.BOS.App.Core.Warn.Parser
{
    [Obsolete("reaplce with NomalMessageSendHanlder")]
    public class NomalSendWarnMessgeHanlder
    {
        /// <summary>
        /// Context.
        /// </summary>
        public Context Context
        {
            get
            {
                // Reads through to ParsingContext on every call, so it reflects whatever context
                // the parsing context holds at that moment.
                return ParsingContext.Context;
            }
        }
        /// <summary>
        /// MergeMessage entity schema.
        /// </summary>
        private BusinessInfo _mergeMessageBusinessInfo;
        /// <summary>
        /// MessageDetail entity schema
        /// </summary>
        private BusinessInfo _messageDetialBusinessInfo;

        /// <summary>
        /// MergeMessage entity schema
        /// </summary>
        protected BusinessInfo MergeMessageBusinessInfo
        {
            get
            {
                // Loaded from metadata on first use and then reused, so later calls on this
                // instance cost no metadata lookup.
                if (_mergeMessageBusinessInfo == null)
                {
                    _mergeMessageBusinessInfo = GetFormMetadataBusinessInfo("BAS_WARNMERGEMESSAGE");
                }

                return _mergeMessageBusinessInfo;
            }
        }
        /// <summary>
        /// MessageDetail entity schema
        /// </summary>
        protected BusinessInfo MessageDetialBusinessInfo
        {
            get
            {
                if (_messageDetialBusinessInfo == null)
                {
                    // Same lazy pattern as MergeMessageBusinessInfo: the detail schema is loaded
                    // once and reused for every detail row built by CreateWarnDetailMessage.
                    _messageDetialBusinessInfo = GetFormMetadataBusinessInfo("BAS_WARNINSIDEMESSAGE");
                }
                return _messageDetialBusinessInfo;
            }
        }
        /// <summary>
        /// ParsingContext
        /// </summary>
        public ParsingContext ParsingContext { get; private set; }
        /// <summary>
        /// MergeTitleInfo
        /// </summary>
        public MergeTitleInfo MergeTitleInfo
        {
            get
            {
                return ParsingContext.MergeTitleInfo;
            }
        }
        /// <summary>
        /// XunTongMessageHanlder
        /// </summary>
        public XunTongMessageHanlder XunTongMessageHanlder { get; set; }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="parsingContext"></param>
        public NomalSendWarnMessgeHanlder(ParsingContext parsingContext)
        {
            // ParsingContext has a private setter and is assigned only here, so Context,
            // MergeTitleInfo and WarnMessage all come from this one object for the handler's
            // lifetime.
            this.ParsingContext = parsingContext;
        }

        /// <summary>
        /// Send the message
        /// </summary>
        public void SendMessage()
        {
            // The handler is created before any message is built, because
            // CreateUserSendWarnMessage reads this property when it decides whether to push a
            // XunTong message.
            this.XunTongMessageHanlder = this.CreateXunTongMessageHanlder(this.Context, this.ParsingContext.WarnMessage);
            List<string> groupItems = this.MergeTitleInfo.GroupItems;
            List<string> sumItems = this.MergeTitleInfo.SumItems;
            WarnMessage warnMessage = this.ParsingContext.WarnMessage;
            SendWarnMessageCollection sendWarnMessageCollection = null;


            // With group fields, the user collection is replaced by a grouped version before
            // messages are built, so CreateSendWarnMessageCollection sees WarnMessageGroups and
            // emits one merged message per group instead of one per user.
            if (groupItems != null && groupItems.Count > 0)
            {
                warnMessage.UserWarnMessageCollection = MessageGroupingPorcessor.GroupUserWarnMessageCollection(
                    warnMessage.UserWarnMessageCollection, groupItems, true);
                sendWarnMessageCollection = this.CreateSendWarnMessageCollection(warnMessage.UserWarnMessageCollection, this.MergeTitleInfo);
            }
            else
            {
                sendWarnMessageCollection = this.CreateSendWarnMessageCollection(warnMessage.UserWarnMessageCollection, this.MergeTitleInfo);
            }
            // The merged messages are stored back on the warn message so code later in the
            // pipeline can reach what was sent.
            this.ParsingContext.WarnMessage.SendWarnMessageCollection = sendWarnMessageCollection;
        }

        /// <summary>
        /// Create SendWarnMessageCollection
        /// </summary>
        /// <param name="userWarnMessageCollection"></param>
        /// <param name="mergeTitleInfo"></param>
        protected SendWarnMessageCollection CreateSendWarnMessageCollection(UserWarnMessageCollection userWarnMessageCollection, MergeTitleInfo mergeTitleInfo)
        {
            SendWarnMessageCollection sendWarnMessageCollection = new SendWarnMessageCollection();
            foreach (KeyValuePair<long, UserWarnMessage> ite in userWarnMessageCollection)
            {
                UserWarnMessage userWarnMessage = ite.Value;
                // A user with groups yields one merged message per non-empty group; a user without
                // groups yields at most one message from all its items. Users or groups with no
                // items produce nothing, which also guarantees CreateUserSendWarnMessage never
                // receives an empty list.
                if (userWarnMessage.WarnMessageGroups != null)
                {
                    foreach (WarnMsgItemGroupInfo group in userWarnMessage.WarnMessageGroups)
                    {
                        if (group.WarnMsgItems.Count >= 1)
                        {
                            SendWarnMessage sendWarnMessage = this.CreateUserSendWarnMessage(userWarnMessage.UserId, group.WarnMsgItems, mergeTitleInfo);
                            sendWarnMessageCollection.Add(sendWarnMessage);
                        }
                    }
                }
                else if (userWarnMessage.GetMessageItems().Count > 0)
                {
                    SendWarnMessage sendWarnMessage = this.CreateUserSendWarnMessage(userWarnMessage.UserId, userWarnMessage.GetMessageItems(), mergeTitleInfo);
                    sendWarnMessageCollection.Add(sendWarnMessage);
                }
            }
            if (sendWarnMessageCollection.Count > 0)
            {
                // The merged headers are saved in one batch after every user has been processed.
                // Their detail rows were already saved inside CreateUserSendWarnMessage, and both
                // are linked through the shared message ID.
                ServiceHelper.GetService<ISaveService>().Save(this.Context, MergeMessageBusinessInfo, sendWarnMessageCollection.ToArray(), null, "");
            }
            return sendWarnMessageCollection;
        }

        /// <summary>
        /// Create UserSendWarnMessage 
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="warnMessageItems"></param>
        /// <param name="mergeTitleInfo"></param>
        protected SendWarnMessage CreateUserSendWarnMessage(long userId, List<WarnMessageItem> warnMessageItems, MergeTitleInfo mergeTitleInfo)
        {
            // Precondition: warnMessageItems holds at least one item, because the title and the
            // sender are taken from items.First().
            WarnMessage warnMessage = this.ParsingContext.WarnMessage;
            SendWarnMessage sendWarnMessage = new SendWarnMessage(this.MergeMessageBusinessInfo.GetDynamicObjectType());

            sendWarnMessage.WarnMessageItems = warnMessageItems;
            SendWarnMessageCollection sendWarnMessageCollection = new SendWarnMessageCollection();
            List<WarnMessageItem> items = warnMessageItems;
            List<SendDetialWarnMessage> sendDetialWarnMessageCollection = new List<SendDetialWarnMessage>();
            // A sequential GUID is used as the merged message ID, and each detail row references
            // it through FMESSAGEID.
            string messageId = SequentialGuid.NewGuid().ToString();
            sendWarnMessage["ID"] = messageId;
            // The merge title is built in a fixed order: the item count, then group values from
            // the first item, then SUM totals over all items, then solution variables. For
            // example, a template "{WarnResult.Count} overdue" with 5 items becomes "5 overdue"
            // before the other replacements run.
            string strMergeTitle = warnMessage.MergeTileValue.Replace("{WarnResult.Count}", items.Count.ToString());
            strMergeTitle = this.ReplaceGroupField(warnMessage.MessageVariablies.ToList(), strMergeTitle, items.First(), this.ParsingContext.WarnDataSourceMetadata, mergeTitleInfo.GroupItems);
            strMergeTitle = this.ReplaceSUMField(warnMessage, items, strMergeTitle, mergeTitleInfo.SumItems);
            strMergeTitle = WarnMessageVeriableHelper.ReplaceFieldFormatByVariables(strMergeTitle, warnMessage.WarnSolutionVariableValues);
            sendWarnMessage["FMergeTitle"] = strMergeTitle;
            sendWarnMessage["FRECEIVERID"] = userId;
            sendWarnMessage["FSENDERID_Id"] = (items.First().MessageEntity as MessageEntity).SenderId;
            sendWarnMessage["FCREATETIME"] = DateTime.Now;
            sendWarnMessage["FWARNID"] = this.ParsingContext.WarnSchedule.WarnId;
            // The header level is the highest level among the merged items, stored as its integer
            // text.
            sendWarnMessage["FWARNLEVEL"] = this.GeMaxtMergeWarnLevel(items);
            sendWarnMessage["FSTATUS"] = "0";

            // Each item's MessageId must be stamped before CreateWarnDetailMessage runs, because
            // that method copies it into FMESSAGEID to tie the detail back to this header.
            foreach (WarnMessageItem item in items)
            {
                (item.MessageEntity as MessageEntity).MessageId = messageId;

                SendDetialWarnMessage sendDetialWarnMessage = this.CreateWarnDetailMessage(item);
                sendDetialWarnMessageCollection.Add(sendDetialWarnMessage);
            }

            if (sendDetialWarnMessageCollection.Count > 0)
            {
                // Details are saved before the mobile loop below, which reads each detail's "ID"
                // field to key the mobile row and the entry added to WarnSendMessageCollection.
                ServiceHelper.GetService<ISaveService>().Save(this.Context, MessageDetialBusinessInfo, sendDetialWarnMessageCollection.ToArray(), null, "");
            }

            //create mobile message collection
            DataTable sendMobileMessageCollection = CreateMoblieMessageCollection();
            // Only items that carry a MobileMessage get a mobile row. Every detail, mobile or not,
            // is still registered in WarnSendMessageCollection under this user and its detail ID.
            foreach (SendDetialWarnMessage sendDetialWarnMessage in sendDetialWarnMessageCollection)
            {
                if (sendDetialWarnMessage.WarnMessageItem.MobileMessage != null)
                {
                    sendDetialWarnMessage.MobileMessage = this.CreateMobileWarnDetailMessage(
                   sendDetialWarnMessage, sendMobileMessageCollection);
                    sendMobileMessageCollection.Rows.Add(sendDetialWarnMessage.MobileMessage);
                }

                this.ParsingContext.WarnSendMessageCollection.AddWarnMessage(sendDetialWarnMessage.WarnMessageItem, userId, sendDetialWarnMessage["ID"].ToString());
            }
            // At most one XunTong push is sent per merged message. It uses the schedule's warning
            // name as its title and the final merge title as its text, and links to the merged
            // message ID rather than to any single detail.
            if (items.Count > 0 && warnMessage.IsSendMobileMessage && this.XunTongMessageHanlder != null)
            {
                string title = this.ParsingContext.WarnSchedule.WarnName;
                string linkUrl = XunTongMessageHanlder.CreateMessageLinkUrl(this.XunTongMessageHanlder.MobileCustomLightAppUrl,
                    messageId, this.ParsingContext.WarnSchedule.WarnObject);
                this.XunTongMessageHanlder.SendXuntongMessage(this.Context, userId, title, strMergeTitle, linkUrl);
            }

            if (sendMobileMessageCollection.Rows.Count > 0)
            {
                // Parameter names match the column names of the table built by
                // CreateMoblieMessageCollection, which BulkInserts fills row by row.
                string insertSql = @"INSERT INTO T_BAS_WARNMOBILEMESSAGE(FID,FTITLE,FCONTENT,FFORMATVALUE) VALUES (@FID,@FTITLE,@FCONTENT,@FFORMATVALUE)";
                DBUtils.BulkInserts(this.Context, insertSql, string.Empty, sendMobileMessageCollection);
            }
            return sendWarnMessage;
        }

        /// <summary>
        /// create inside WarnMessage detail data
        /// </summary>
        /// <param name="warnMessageItem"></param>
        protected SendDetialWarnMessage CreateWarnDetailMessage(WarnMessageItem warnMessageItem)
        {
            MessageEntity messageEntity = warnMessageItem.MessageEntity as MessageEntity;
            SendDetialWarnMessage sendDetialWarnMessage = new SendDetialWarnMessage(this.MessageDetialBusinessInfo.GetDynamicObjectType());
            sendDetialWarnMessage["FTitle"] = messageEntity.Title;
            sendDetialWarnMessage["FContent"] = messageEntity.Content;
            sendDetialWarnMessage["FMESSAGEID"] = messageEntity.MessageId;
            // The item's private key value string is folded into DataKeyValues before that
            // dictionary is serialized into FKEYVALUE.
            MessageItemKeyValueUtils.AddkeyValueToJson(warnMessageItem.PrivateKeyValueString, warnMessageItem.DataKeyValues);
            sendDetialWarnMessage["FKEYVALUE"] = MessageItemKeyValueUtils.ToJSONString(warnMessageItem.DataKeyValues, false);
            // The level is stored as the integer value of the enum in text form, the same encoding
            // GeMaxtMergeWarnLevel uses for the header.
            sendDetialWarnMessage["FWARNLEVEL"] = ((int)warnMessageItem.Level).ToString();
            sendDetialWarnMessage["FProcessStatus"] = "0";
            sendDetialWarnMessage.WarnMessageItem = warnMessageItem;
            return sendDetialWarnMessage;
        }

        /// <summary>
        /// Create MobileWarnDetailMessage.
        /// </summary>
        /// <param name="sendDetialWarnMessage"></param>
        /// <param name="sendMobileMessageCollection"></param>
        protected DataRow CreateMobileWarnDetailMessage(SendDetialWarnMessage sendDetialWarnMessage,
            DataTable sendMobileMessageCollection)
        {
            DataRow row = sendMobileMessageCollection.NewRow();
            // Returns null instead of a row when there is no mobile message or the detail has no
            // ID yet. A row is only filled in once both are present.
            if (sendDetialWarnMessage.WarnMessageItem.MobileMessage == null) return null;
            string id = sendDetialWarnMessage["ID"].ToString();
            if (string.IsNullOrWhiteSpace(id)) return null;//message not sava success
            sendDetialWarnMessage.WarnMessageItem.MobileMessage.Id = id;
            // When the mobile message serializes to non-blank JSON, FTITLE and FCONTENT are left
            // empty and the JSON in FFORMATVALUE carries the content. Plain title and content are
            // written only when the JSON is blank.
            string formatValueJson = sendDetialWarnMessage.WarnMessageItem.MobileMessage.ToJson().ToJSONString();
            row["FID"] = id;
            row["FTITLE"] = string.IsNullOrWhiteSpace(formatValueJson) ? sendDetialWarnMessage.WarnMessageItem.MobileMessage.Title : "";
            row["FCONTENT"] = string.IsNullOrWhiteSpace(formatValueJson) ? sendDetialWarnMessage.WarnMessageItem.MobileMessage.Content : "";
            row["FFORMATVALUE"] = sendDetialWarnMessage.WarnMessageItem.MobileMessage.ToJson().ToJSONString();
            return row;
        }

        /// <summary>
        /// Create XunTongMessageHanlder
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="warnMessage"></param>
        protected XunTongMessageHanlder CreateXunTongMessageHanlder(Context ctx, WarnMessage warnMessage)
        {
            XunTongMessageHanlder hanlder = null;
            // Chooses credentials in order: the pair set on the warn message, then the pub account
            // loaded by WarnLightAppService. Every branch returns a non-null handler.
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(warnMessage.MobilePubAcctCode) && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(warnMessage.MobilePubAcctPrivateKey))
            {//兼容旧的发送消息，旧的消息 MobilePubAcctCode  MobilePubAcctPrivateKey CustomLightAppUrl 由规则指定
                hanlder = new XunTongMessageHanlder(warnMessage.MobilePubAcctCode, warnMessage.MobilePubAcctPrivateKey,warnMessage.MobileCustomLightAppUrl);
                Logger.Info("BOSXT", " create xuntong messasge old hanlder.");
            }
            else
            {
                // Handlers built from the loaded pub account, or from empty credentials, have
                // IsLinkUrl set to false. Only a handler built from the warn message's own pair
                // keeps its default.
                WarnLightAppService service = new WarnLightAppService();
                DynamicObject publicAccount = service.LoadPubAccount(this.Context);
                if (publicAccount != null && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(publicAccount["AccountID"]) && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(publicAccount["AccountKey"]))
                {
                    hanlder = new XunTongMessageHanlder(publicAccount["AccountID"].ToString(), publicAccount["AccountKey"].ToString(), warnMessage.MobileCustomLightAppUrl);
                    hanlder.IsLinkUrl = false;
                    Logger.Info("BOSXT", " create xuntong messasge new hanlder.");
                }
                else
                {
                    // When no usable account is found, a handler with empty ID and key is still
                    // returned, so callers that only check for null will still reach
                    // SendXuntongMessage.
                    hanlder = new XunTongMessageHanlder(string.Empty, string.Empty, warnMessage.MobileCustomLightAppUrl);
                    hanlder.IsLinkUrl = false;
                    Logger.Info("BOSXT", "can not create xuntong messasge hanlder.the publicaccount is empty.");
                }
            }
            return hanlder;
        }

        /// <summary>
        /// Replace group field
        /// </summary>
        /// <param name="messageVariablies">message variablies</param>
        /// <param name="contentFormat">Content format</param>
        /// <param name="warnMsgItem"></param>
        /// <param name="warnDataSourceMetadata"></param>
        /// <param name="groupByItems">Group item</param>
        /// <returns></returns>
        private string ReplaceGroupField(List<WarnMessageVeriable> messageVariablies, string contentFormat, WarnMessageItem warnMsgItem,
            FormMetadata warnDataSourceMetadata, List<string> groupByItems)
        {
            string mergeTitle = contentFormat;
            // With no group fields the title is returned unchanged, which is always the case when
            // SendMessage took its ungrouped branch.
            if (groupByItems == null || groupByItems.Count < 1) return mergeTitle;

            // Group values come from the first item only, since items in one group share their
            // group field values. Each group field key is replaced literally in the title, and a
            // null value leaves that key text in place.
            if (this.ParsingContext.IsReportDataSource)
            {//工作表单
                foreach (string groupField in groupByItems)
                {
                    var groupFieldValue = WarnMessageVeriableHelper.GetVeriableValueFormReportData(warnMsgItem.WarnRowData, groupField);
                    if (groupFieldValue != null)
                    {
                        mergeTitle = mergeTitle.Replace(groupField, groupFieldValue);
                    }
                }
            }
            else
            {//普通业务单据
                // The locale passed for value formatting prefers the log locale, then the user
                // locale, and is null when neither is set.
                int? localeId = null;
                if (this.Context.LogLocale != null)
                {
                    localeId = this.Context.LogLocale.LCID;
                }
                else if (this.Context.UserLocale != null)
                {
                    localeId = this.Context.UserLocale.LCID;
                }
                foreach (string groupField in groupByItems)
                {
                    var groupFieldVeriable = WarnMessageVeriableHelper.GetMessageVeriableByKey(messageVariablies, groupField);
                    // For business-form data sources the row data is cast to WarnRowDynamicObject,
                    // and the value is resolved through the message variable whose key matches the
                    // group field.
                    var groupFieldValue =
                         WarnMessageVeriableHelper.GetVeriableValueFormData((warnMsgItem.WarnRowData as WarnRowDynamicObject).DataRow, warnDataSourceMetadata, groupFieldVeriable, localeId);
                    if (groupFieldValue != null)
                    {
                        mergeTitle = mergeTitle.Replace(groupField, groupFieldValue);
                    }
                }
            }
            return mergeTitle;
        }

        /// <summary>
        /// 替换合并的合计值
        /// </summary>
        /// <param name="warnMessage"></param>
        /// <param name="items"></param>
        /// <param name="strMergeTitle"></param>
        /// <param name="sumItems"></param>
        /// <returns></returns>
        private string ReplaceSUMField(WarnMessage warnMessage, List<WarnMessageItem> items, string strMergeTitle, List<string> sumItems)
        {
            string mergeTitle = strMergeTitle;
            // Without sum fields the title is returned as is, so SUMMergeTitle and
            // ArithmeticGoalString run only when the merge title defines totals.
            if (sumItems == null || sumItems.Count < 1) return mergeTitle;
            string formatValue = string.Empty;
            SUMMergeTitle help = new SUMMergeTitle();
            // The totals are computed over all items in the merged message, not only the first,
            // and are then substituted into the title.
            Dictionary<string, string> hitValues = help.DoIt(items, sumItems);
            ArithmeticGoalString ags = new ArithmeticGoalString();
            mergeTitle = ags.DoIt(warnMessage, strMergeTitle, hitValues, null, true);
            return mergeTitle;
        }

        /// <summary>
        /// Get merge warnmessage level
        /// </summary>
        /// <param name="items"></param>
        private string GeMaxtMergeWarnLevel(List<WarnMessageItem> items)
        {
            // Starts at enum value 0, so for items at levels 1, 3 and 2 the result is "3", and the
            // result is "0" if no item is above 0.
            WarnEnums.WarnLevel maxWarnLevel = (WarnEnums.WarnLevel)0;
            foreach (WarnMessageItem item in items)
            {
                if (item.Level > maxWarnLevel)
                {
                    maxWarnLevel = item.Level;
                }
            }
            return ((int)maxWarnLevel).ToString();
        }

        /// <summary>
        /// create mobilemessage collection table
        /// </summary>
        /// <returns></returns>
        public static DataTable CreateMoblieMessageCollection()
        {
            // Column names and order match the parameters of the INSERT used in
            // CreateUserSendWarnMessage. All columns are strings, so the ID and JSON are stored as
            // text.
            DataTable mobileMessageCollection = new DataTable("T_BAS_WARNMOBILEMESSAGE");
            DataColumn column = new DataColumn();
            column.DataType = typeof(String);
            column.ColumnName = "FID";
            mobileMessageCollection.Columns.Add(column);

            column = new DataColumn();
            column.DataType = typeof(String);
            column.ColumnName = "FTITLE";
            mobileMessageCollection.Columns.Add(column);

            column = new DataColumn();
            column.DataType = typeof(String);
            column.ColumnName = "FCONTENT";
            mobileMessageCollection.Columns.Add(column);

            column = new DataColumn();
            column.DataType = typeof(String);
            column.ColumnName = "FFORMATVALUE";
            mobileMessageCollection.Columns.Add(column);
            return mobileMessageCollection;
        }

        /// <summary>
        /// Load FormMetadata BusinessInfo entity.
        /// </summary>
        public BusinessInfo GetFormMetadataBusinessInfo(string formId)
        {
            IMetaDataService metaDataService = ServiceHelper.GetService<IMetaDataService>();
            // The loaded metadata is cast to FormMetadata, and only its BusinessInfo schema is
            // kept, for building and saving dynamic objects.
            FormMetadata formMetadata = (FormMetadata)metaDataService.Load(this.Context, formId, true);
            return formMetadata.BusinessInfo;
        }
    }
}
