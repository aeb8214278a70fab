/*
 * Turns the parsed warning held by a ParsingContext into stored messages. Each receiving user, or
 * each non-empty group of a user's items, gets one merged message record, one detail record per
 * warning item, and a mobile row for items that carry a mobile message. SendMessage drives the
 * flow: it creates the XunTong handler and regroups the items when the merge title names group
 * items. It then builds the merged messages through CreateSendWarnMessageCollection,
 * CreateUserSendWarnMessage and CreateWarnDetailMessage. Save persists details, mobile rows and
 * merged messages in that order, and the result is written back onto the context's WarnMessage.
 */
using Kingdee.BOS;
using Kingdee.BOS.App.Core.Warn.LightApp;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FormElement;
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
using Kingdee.BOS.App.Core.Warn.MergeTitle;
using Kingdee.BOS.BusinessEntity.BusinessFlow;

namespace Kingdee.BOS.App.Core.Warn.Parser
{
    /// <summary>
    /// Holds no state of its own beyond what the constructor takes from the ParsingContext and the
    /// two lazily loaded form models, so one instance serves one parsed warning.
    /// </summary>
    public class NomalMessageSendHanlder
    {
        #region 属性
        
        /// <summary>
        /// Reads through ParsingContext, so it is only usable once the constructor has set that
        /// property.
        /// </summary>
        public Kingdee.BOS.Context Context
        {
            get { return this.ParsingContext.Context; }
        }

        /// <summary>
        /// Cache for the merged-message form model; stays null until MergeMessageBusinessInfo is
        /// first read.
        /// </summary>
        private BusinessInfo _mergeMessageBusinessInfo;
        /// <summary>
        /// Loaded on first use and then reused for the object type of every merged message and for
        /// the final save in Save.
        /// </summary>
        protected BusinessInfo MergeMessageBusinessInfo
        {
            get
            {
                if (_mergeMessageBusinessInfo == null)
                {
                    _mergeMessageBusinessInfo = this.GetFormMetadataBusinessInfo("BAS_WARNMERGEMESSAGE");
                }
                return _mergeMessageBusinessInfo;
            }
        }

        /// <summary>
        /// Cache for the detail-message form model; stays null until MessageDetialBusinessInfo is
        /// first read.
        /// </summary>
        private BusinessInfo _messageDetialBusinessInfo;
        /// <summary>
        /// Loaded on first use and then reused for the object type of every detail message and for
        /// the detail save in Save.
        /// </summary>
        protected BusinessInfo MessageDetialBusinessInfo
        {
            get
            {
                if (_messageDetialBusinessInfo == null)
                {
                    _messageDetialBusinessInfo = this.GetFormMetadataBusinessInfo("BAS_WARNINSIDEMESSAGE");
                }
                return _messageDetialBusinessInfo;
            }
        }
        public ParsingContext ParsingContext { get;  private set; }
        /// <summary>
        /// 合并标题头信息
        /// </summary>
        public MergeTitleInfo MergeTitleInfo { get; private set; }

        public Dictionary<int,MergeTitleInfo> MergeTitleInfo_L { get; private set; }

        /// <summary>
        /// Assigned at the start of every SendMessage call.
        /// </summary>
        public XunTongMessageHanlder XunTongMessageHanlder { get; set; }

        public MessageVariableContianer WarnMessageVariableContianer { get; set; }

        public MergeTitleParser MergeTitleParser { get; set; }
        #endregion
        #region 构造函数

        /// <summary>
        /// Takes the merge title settings from the context and builds one variable container from
        /// the context's variable values, fields and metadata. The MergeTitleParser then shares
        /// that container, so both read the same variable values.
        /// </summary>
        public NomalMessageSendHanlder(ParsingContext parsingContext)
        {
            this.ParsingContext = parsingContext;
            this.MergeTitleInfo = this.ParsingContext.MergeTitleInfo;
            // WarnSourcePKData is taken with an as cast, so it is null when the context holds some
            // other type.
            this.WarnMessageVariableContianer = new MessageVariableContianer(parsingContext.SolutionVariableValues, this.ParsingContext.AllVariableFieldCollection, this.ParsingContext.WarnSolutionMetadata, this.ParsingContext.WarnDataSourceMetadata, this.ParsingContext.WarnSolutionDynamicData)
            {
                Languaes= this.ParsingContext.Context.SysLanguages,
                VariableValueReader=this.ParsingContext.VariableValueReader,
                WarnSourcePKData=this.ParsingContext.WarnSourcePKData as DynamicDataDictionary,
                WarnDataSourceQueryInfo=ParsingContext.WarnDataSourceQueryInfo

            };
            this.MergeTitleParser = new MergeTitleParser(this.ParsingContext.MegerTitleVariableFieldCollection, this.WarnMessageVariableContianer);
        }
        #endregion
        #region 消息发送处理
        /// <summary>
        /// 集团版改造
        /// </summary>
        public void SendMessage()
        {            
            this.XunTongMessageHanlder = CreateXunTongMessageHanlder(this.Context, this.ParsingContext.WarnMessage);          
            var groupItemNames = this.MergeTitleInfo.GroupItems;
            var warnMessage = this.ParsingContext.WarnMessage;
            SendWarnMessageCollection sendWarnMessageCollection = null;
            // Grouping happens only when the merge title names group items. The regrouped
            // collection replaces the one on the WarnMessage itself before the send messages are
            // built from it.
            if (groupItemNames!= null && groupItemNames.Count > 0)
            {
                warnMessage.UserWarnMessageCollection = MessageGroupingPorcessor.GroupUserWarnMessageCollection(warnMessage.UserWarnMessageCollection, groupItemNames,true);
                sendWarnMessageCollection = CreateSendWarnMessageCollection(warnMessage.UserWarnMessageCollection, this.MergeTitleInfo);
            }
            else
            {
                sendWarnMessageCollection = CreateSendWarnMessageCollection(warnMessage.UserWarnMessageCollection, this.MergeTitleInfo);
            }
            // Save runs before the collection is published on the context, so the context only
            // receives it once persistence has returned; if Save throws, the context keeps its
            // previous value.
            this.Save(sendWarnMessageCollection);
            this.ParsingContext.WarnMessage.SendWarnMessageCollection = sendWarnMessageCollection;
        }
        /// <summary>
        /// 集团版改造
        /// </summary>
        protected SendWarnMessageCollection CreateSendWarnMessageCollection(UserWarnMessageCollection userWarnMessageCollection,MergeTitleInfo mergeTitleInfo)
        {
            SendWarnMessageCollection sendWarnMessages = new SendWarnMessageCollection();
            // Produces one SendWarnMessage per non-empty group when a user message has groups,
            // otherwise one per user with items. Empty groups and users are skipped, so
            // CreateUserSendWarnMessage never receives an empty list from here.
            foreach (var keyValue in userWarnMessageCollection)
            {                
                var userWarnMessage = keyValue.Value;
                if (userWarnMessage.WarnMessageGroups != null)
                {
                    foreach (var warnMessageGroup in userWarnMessage.WarnMessageGroups)
                    {
                        if (warnMessageGroup.WarnMsgItems.Count >= 1)
                        {
                            var sendWarnMessage = this.CreateUserSendWarnMessage(userWarnMessage.UserId, warnMessageGroup.WarnMsgItems, mergeTitleInfo);
                            sendWarnMessages.Add(sendWarnMessage);
                         }
                      }
                }
                else
                {
                    // GetMessageItems is called twice, once for the check and once for the build.
                    if(userWarnMessage.GetMessageItems().Count>0)
                    {                        
                        var sendWarnMessage = this.CreateUserSendWarnMessage(userWarnMessage.UserId, userWarnMessage.GetMessageItems(), mergeTitleInfo);
                        sendWarnMessages.Add(sendWarnMessage);
                    }
                   
                }
            }
            return sendWarnMessages;
        }
        /// <summary>
        /// 集团版改造
        /// </summary>
        protected SendWarnMessage CreateUserSendWarnMessage(long userId, List<WarnMessageItem> warnMessageItems, MergeTitleInfo mergeTitleInfo)
        {            
            var warnMessage = this.ParsingContext.WarnMessage;
            // The merged message is a dynamic object of the merge form's type, so the field keys
            // set below must exist on that form.
            var userWarnMessage = new SendWarnMessage(this.MergeMessageBusinessInfo.GetDynamicObjectType());
            userWarnMessage.WarnMessageItems = warnMessageItems;
            var warnMsgItems = warnMessageItems;
            var detialMessages = new List<SendDetialWarnMessage>();
            // The parser returns both a plain title and an optional localized title built from the
            // same items and settings.
            var mergeResult = this.MergeTitleParser.GetMergeTitleResult(warnMessage, warnMessageItems, mergeTitleInfo);
            var mergeTitle_L = mergeResult.Title_L;
            string mergeTitle = mergeResult.Title;            
            // A sequential GUID serves as the merged message's key. It is written to the record,
            // to the Id property and to every item's MessageEntity below.
            var messageId = SequentialGuid.NewGuid().ToString();
            
            userWarnMessage["ID"] = messageId;
            // Without multi-language support, any localized title from the parser is discarded and
            // replaced by the plain title under the context LCID.
            if (!ParsingContext.IsEnableMultiLang)
            {
                mergeTitle_L = new LocaleValue(mergeTitle,ParsingContext.LCID);
            }
            if (mergeTitle_L != null)
            {
                //多语支持，把主语言填以key的主语言值
                if (ParsingContext.IsSuportMainLangOld && ParsingContext.LCID == 2052 )
                {
                    // This overwrite happens only when the old main-language mode is on and the
                    // context LCID is 2052; other LCIDs keep the parser's value.
                    mergeTitle_L[ParsingContext.LCID] = mergeTitle;
                }
                userWarnMessage["FMergeTitle_L"] = mergeTitle_L;
            }
            else
            {
                // Fallback when the parser returned no localized title while multi-language is
                // enabled.
                userWarnMessage["FMergeTitle_L"] = new LocaleValue(mergeTitle, ParsingContext.LCID);
            }

            userWarnMessage["FRECEIVERID"] = userId;
            // The sender comes from the first item, so the list must be non-empty and its
            // MessageEntity must be a MessageEntity.
            userWarnMessage["FSENDERID_Id"] = (warnMsgItems.First().MessageEntity as MessageEntity).SenderId;
            userWarnMessage["FCREATETIME"] = DateTime.Now;
            userWarnMessage["FWARNID"] = this.ParsingContext.WarnSchedule.WarnId;
            // Stored as the text of the highest item level's integer value.
            userWarnMessage["FWARNLEVEL"] = this.GeMaxtMergeWarnLevel(warnMsgItems);
            // New merged messages start with status and process status both "0".
            userWarnMessage["FSTATUS"] = "0";
            userWarnMessage["FProcessStatus"] = "0";
            userWarnMessage.UserId = userId;
            userWarnMessage.Id = messageId;
            // MessageId must be stamped before CreateWarnDetailMessage, because that method copies
            // it into FMESSAGEID and links each detail to this merged message.
            foreach (var warnMsgItem in warnMsgItems)
            {
                (warnMsgItem.MessageEntity as Kingdee.BOS.BusinessEntity.BusinessFlow.MessageEntity).MessageId = messageId;
                var detialMessage = this.CreateWarnDetailMessage(warnMsgItem);
                detialMessages.Add(detialMessage);
            }
            userWarnMessage.SendDetialMessages = detialMessages;
            // Each merged message gets its own mobile table; only details whose item carries a
            // mobile message add a row.
            var sendMoblieMessages = CreateMoblieMessageCollection();
            foreach (var item in detialMessages)
            {
                if (item.WarnMessageItem.MobileMessage != null)
                {
                    // CreateMobileWarnDetailMessage creates the row from this table but does not
                    // add it, so the add on the next line is required. The row is also kept on the
                    // detail so Save can set its FID.
                    item.MobileMessage = CreateMobileWarnDetailMessage(item, sendMoblieMessages);
                    sendMoblieMessages.Rows.Add(item.MobileMessage);
                }

            }
            userWarnMessage.SendMoblieMessages = sendMoblieMessages;
            return userWarnMessage;
        }
        /// <summary>
        /// 集团版改造
        /// </summary>
        protected SendDetialWarnMessage CreateWarnDetailMessage(WarnMessageItem warnMessageItem)
        {
            var dataMessageEntity = warnMessageItem.MessageEntity as MessageEntity;
            var warnDetailMessage = new SendDetialWarnMessage(this.MessageDetialBusinessInfo.GetDynamicObjectType());

            // Localized title and content come from MessageEntity_L when present; otherwise both
            // start as null.
            LocaleValue title_L = warnMessageItem.MessageEntity_L != null ? warnMessageItem.MessageEntity_L.Title : null;
            LocaleValue content_L = warnMessageItem.MessageEntity_L != null ? warnMessageItem.MessageEntity_L.Content : null;
            // Without multi-language support, both are rebuilt from the plain title and content
            // under the context LCID. They are written back into MessageEntity_L so later readers
            // of the item see the same values.
            if (!ParsingContext.IsEnableMultiLang)
            {
                title_L = new LocaleValue(dataMessageEntity.Title, ParsingContext.LCID);
                content_L = new LocaleValue(dataMessageEntity.Content, ParsingContext.LCID);
                if (warnMessageItem.MessageEntity_L != null)
                {
                    warnMessageItem.MessageEntity_L.Title = title_L;
                    warnMessageItem.MessageEntity_L.Content = content_L;
                }
            }

            // When multi-language is on and the item has no MessageEntity_L, FTitle_L and
            // FContent_L are left unset.
            if (title_L != null)
            {
                if (ParsingContext.IsSuportMainLangOld)
                {
                    title_L[ParsingContext.LCID] = dataMessageEntity.Title;//标题兼容ERP，由于ERP升级包里没有修改数据，所以，这些执行后，会把主语言也追加上写入数据库
                }
                warnDetailMessage["FTitle_L"] = title_L;
            }
            if (content_L != null)
            {
                if (ParsingContext.IsSuportMainLangOld)
                {
                    content_L[ParsingContext.LCID] = dataMessageEntity.Content;//内容兼容处理ERP，由于ERP升级包里没有修改数据，所以，这些执行后，会把主语言也追加上写入数据库
                }
                warnDetailMessage["FContent_L"] = content_L;
            }
            // Reads the id stamped by CreateUserSendWarnMessage; called from elsewhere without
            // that stamp, this field takes whatever MessageId already holds.
            warnDetailMessage["FMESSAGEID"] = dataMessageEntity.MessageId;
            // Runs before ToJSONString, so FKEYVALUE reflects whatever this call adds to
            // DataKeyValues.
            MessageItemKeyValueUtils.AddkeyValueToJson(warnMessageItem.PrivateKeyValueString, warnMessageItem.DataKeyValues);
            warnDetailMessage["FKEYVALUE"] = MessageItemKeyValueUtils.ToJSONString(warnMessageItem.DataKeyValues, false);
            // Level is stored as the text of its integer enum value, matching the format used for
            // the merged message's FWARNLEVEL.
            warnDetailMessage["FWARNLEVEL"] = ((int)warnMessageItem.Level).ToString();
            warnDetailMessage["FProcessStatus"] = "0";
            warnDetailMessage.WarnMessageItem = warnMessageItem;
            return warnDetailMessage;
        }

        /// <summary>
        /// 生成移动端预警消息实体
        /// </summary>
        /// <param name="sendDetialWarnMessage"></param>
        /// <param name="sendMobileMessageCollection"></param>
        /// <returns></returns>
        protected DataRow CreateMobileWarnDetailMessage(SendDetialWarnMessage sendDetialWarnMessage, DataTable sendMobileMessageCollection)
        {
            // The row takes the four columns of the table from CreateMoblieMessageCollection; it
            // is returned unattached and the caller adds it.
            DataRow dr_mobileMsg = sendMobileMessageCollection.NewRow();

            // Returns null when the item has no mobile message. CreateUserSendWarnMessage checks
            // this before calling, so a null never reaches its table.
            if ((sendDetialWarnMessage.WarnMessageItem.MobileMessage == null)) return null;
            //手机端样式
            var WarnMesssageformatvalue = sendDetialWarnMessage.WarnMessageItem.MobileMessage.ToJson().ToJSONString();
            // Title and content are copied only when the JSON text is blank. For example, a
            // non-empty JSON string leaves FTITLE and FCONTENT as "" and only FFORMATVALUE carries
            // the message.
            dr_mobileMsg["FTITLE"] = string.IsNullOrWhiteSpace(WarnMesssageformatvalue) ? sendDetialWarnMessage.WarnMessageItem.MobileMessage.Title : "";
            dr_mobileMsg["FCONTENT"] = string.IsNullOrWhiteSpace(WarnMesssageformatvalue) ? sendDetialWarnMessage.WarnMessageItem.MobileMessage.Content : "";
            dr_mobileMsg["FFORMATVALUE"] = sendDetialWarnMessage.WarnMessageItem.MobileMessage.ToJson().ToJSONString();
            return dr_mobileMsg;
        }

        protected void Save(SendWarnMessageCollection sendWarnMessageCollection)
        {
            // Each merged message's details and mobile rows are written inside the loop, while all
            // merged messages are saved together after it.
            foreach (var sendWarnMessage in sendWarnMessageCollection)
            {


                var sendDetialWarnMessages = sendWarnMessage.SendDetialMessages;
                if (sendDetialWarnMessages.Count > 0)
                {
                    // All details of one merged message are saved in a single call, and only when
                    // there is at least one.
                    ServiceHelper.GetService<ISaveService>().Save(this.Context, this.MessageDetialBusinessInfo, sendDetialWarnMessages.ToArray(), null, "");
                }

                foreach (var item in sendDetialWarnMessages)
                {
                    // The ID is read after the detail save, then reused as the mobile message Id
                    // and as the mobile row FID, so a mobile row shares its key with its detail.
                    var dataPrimaryKeyValue = item["ID"].ToString();
                    if (item.WarnMessageItem.MobileMessage != null)
                    {
                        item.WarnMessageItem.MobileMessage.Id = dataPrimaryKeyValue;
                    }

                    if (item.MobileMessage != null)
                    {
                        item.MobileMessage["FID"] = dataPrimaryKeyValue;
                    }
                }

                // The parameter names match the column names of the table from
                // CreateMoblieMessageCollection, which BulkInserts fills from the rows.
                if (sendWarnMessage.SendMoblieMessages != null && sendWarnMessage.SendMoblieMessages.Rows.Count > 0)
                {
                    string strMobilesql = "INSERT INTO T_BAS_WARNMOBILEMESSAGE(FID,FTITLE,FCONTENT,FFORMATVALUE)" +
                        " VALUES (@FID,@FTITLE,@FCONTENT,@FFORMATVALUE)";

                    DBUtils.BulkInserts(this.Context, strMobilesql, string.Empty, sendWarnMessage.SendMoblieMessages);

                }



            }
            // Merged messages are saved in one call after every detail and mobile row, and skipped
            // when the collection is empty.
            if (sendWarnMessageCollection.Count > 0)
            {
                ServiceHelper.GetService<ISaveService>().Save(this.Context, this.MergeMessageBusinessInfo, sendWarnMessageCollection.ToArray(), null, "");
            }
        }

        /// <summary>
        /// Every branch constructs a handler, so the result is never null; only the credentials and
        /// the link setting differ.
        /// </summary>
        protected XunTongMessageHanlder CreateXunTongMessageHanlder(Context ctx, WarnMessage warnMessage)
        {
            XunTongMessageHanlder xunTongMessageHanlder = null;
            //消息中心事件发布公共账号开放之前的处理
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(warnMessage.MobilePubAcctCode) && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(warnMessage.MobilePubAcctPrivateKey))
            {
                xunTongMessageHanlder = new XunTongMessageHanlder(warnMessage.MobilePubAcctCode, warnMessage.MobilePubAcctPrivateKey, warnMessage.MobileCustomLightAppUrl);
                Logger.Info("BOSXT", " create xuntong messasge old hanlder.");
            }
            else
            {
                //消息中心事件发布公共账号开放之后的处理
                DynamicObject pubAccount = new WarnLightAppService().LoadPubAccount(this.Context);
                if (pubAccount != null && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(pubAccount["AccountID"]) && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(pubAccount["AccountKey"]))
                {
                    xunTongMessageHanlder = new XunTongMessageHanlder(pubAccount["AccountID"].ToString(), pubAccount["AccountKey"].ToString(), warnMessage.MobileCustomLightAppUrl);
                    xunTongMessageHanlder.IsLinkUrl = false; //预警消息需要无链接使用
                    Logger.Info("BOSXT", " create xuntong messasge new hanlder.");
                }
                else
                {
                    // With no usable account, the handler is built with empty credentials, and
                    // only a log entry records that case.
                    xunTongMessageHanlder = new XunTongMessageHanlder(string.Empty, string.Empty, warnMessage.MobileCustomLightAppUrl);
                    xunTongMessageHanlder.IsLinkUrl = false; //预警消息需要无链接使用
                    Logger.Info("BOSXT", "can not create xuntong messasge hanlder.the publicaccount is empty.");
                }
            }
            return xunTongMessageHanlder;
        }

        #endregion

        #region Helper方法
        /// <summary>
        /// 创建移动端数据表
        /// </summary>
        /// <returns></returns>
        public static DataTable CreateMoblieMessageCollection()
        {
            // Each call returns a new empty table with four string columns whose names match the
            // INSERT statement used in Save.
            DataTable dt = new DataTable("T_BAS_WARNMOBILEMESSAGE");
            DataColumn dc;
            dc = new DataColumn();
            dc.DataType = typeof(string);
            dc.ColumnName = "FID";
            dt.Columns.Add(dc);
            dc = new DataColumn();
            dc.DataType = typeof(string);
            dc.ColumnName = "FTITLE";
            dt.Columns.Add(dc);
            dc = new DataColumn();
            dc.DataType = typeof(string);
            dc.ColumnName = "FCONTENT";
            dt.Columns.Add(dc);
            dc = new DataColumn();
            dc.DataType = typeof(string);
            dc.ColumnName = "FFORMATVALUE";
            dt.Columns.Add(dc);
            return dt;
        }
        /// <summary>
        /// REPORTSCHEDULE 替换关键字段
        /// </summary>
        /// <param name="messageVariablies"></param>
        /// <param name="warnMsgItem"></param>
        /// <param name="groupByItems"></param>
        /// <param name="contentFormat"></param>
        /// <param name="lcid"></param>
        /// <returns></returns>
        private string ReplaceGroupField(List<WarnMessageVeriable> messageVariablies, WarnMessageItem warnMsgItem, List<string> groupByItems, string contentFormat,int lcid=2502)
        {
            var dataSrouce = this.ParsingContext.WarnDataSourceMetadata;
            string strMergeTitle = contentFormat;
            if (groupByItems == null || groupByItems.Count < 1)
            {
                return strMergeTitle;
            }
            // Report data sources read values straight from the report row by group item key;
            // other sources look up the message variable first and read through the data source
            // metadata with the given lcid.
            if (this.ParsingContext.IsReportDataSource)
            {
                foreach (var strGroupItem in groupByItems)
                {
                    var vlaue = WarnMessageVeriableHelper.GetVeriableValueFormReportData(warnMsgItem.WarnRowData, strGroupItem);
                    if (vlaue != null)
                    {
                        // string.Replace substitutes every occurrence of the group item text, not
                        // only the first.
                        strMergeTitle = strMergeTitle.Replace(strGroupItem, vlaue);
                    }

                }
            }
            else
            {
                foreach (var strGroupItem in groupByItems)
                {
                    var veriable = WarnMessageVeriableHelper.GetMessageVeriableByKey(messageVariablies, strGroupItem);
                    // Expects WarnRowData to be a WarnRowDynamicObject, since its DataRow is read
                    // directly.
                    var vlaue = WarnMessageVeriableHelper.GetVeriableValueFormData((warnMsgItem.WarnRowData as WarnRowDynamicObject).DataRow, dataSrouce, veriable,lcid);
                    if (vlaue != null)
                    {
                        strMergeTitle = strMergeTitle.Replace(strGroupItem, vlaue);
                    }

                }
            }
            return strMergeTitle;
        }
        /// <summary>
        /// REPORTSUM 替换关键函数SUM
        /// </summary>
        /// <param name="warnMessage"></param>
        /// <param name="items"></param>
        /// <param name="strMergeTitle"></param>
        /// <param name="sumItems"></param>
        /// <returns></returns>
        private string ReplaceSUMField(WarnMessage warnMessage, List<WarnMessageItem> items, string strMergeTitle, List<string> sumItems)
        {
            string goalMergeTitle = strMergeTitle;
            if (sumItems == null || sumItems.Count < 1)
            {
                return goalMergeTitle;
            }
            //获取并统计指标
            SUMMergeTitle sumInnerMergeTitle = new SUMMergeTitle();
            // Totals for the sum items are collected across all items in the list.
            var dicSum = sumInnerMergeTitle.DoIt(items, sumItems);
            ArithmeticGoalString arithmeticGoalString = new ArithmeticGoalString();
            //计算算术表达式并替换指标
            goalMergeTitle = arithmeticGoalString.DoIt(warnMessage, strMergeTitle, dicSum, null, true);
            return goalMergeTitle;

        }
        /// <summary>
        /// 获取最高的合并的预警级别
        /// </summary>
        /// <returns></returns>
        private string GeMaxtMergeWarnLevel(List<WarnMessageItem> items)
        {
            // Starts from blue and keeps any level whose enum value is greater, so an empty list
            // yields blue's value.
            WarnEnums.WarnLevel maxWarnLevel = WarnEnums.WarnLevel.blue;
            foreach (var item in items)
            {
                if (item.Level > maxWarnLevel)
                {
                    maxWarnLevel = item.Level;
                }
            }
            return ((int)maxWarnLevel).ToString();
        }




        /// <summary>
        /// 根据formid获取配置的模型
        /// </summary>
        /// <param name="formId"></param>
        /// <returns></returns>
        public BusinessInfo GetFormMetadataBusinessInfo(string formId)
        {
            var metaDataService = ServiceHelper.GetService<IMetaDataService>();
            // Used by the two lazy properties with the merge and detail form ids. The loaded
            // metadata must be FormMetadata, because the as cast gives null otherwise and reading
            // BusinessInfo then throws.
            var reportMetaData = metaDataService.Load(this.Context, formId, true) as FormMetadata; //通过id获取数据模型               
            var businessInfo = reportMetaData.BusinessInfo;
            return businessInfo;
        }

       #endregion

    }
}
