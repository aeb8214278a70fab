/*
 * Turns each row of a warning's data into one message per receiver. The constructor takes the
 * parsing context, builds a variable container from the solution's variable values, message
 * variables and metadata, picks a link parser, and sets the container's locale.
 * CreateMessageItemList first resolves the configured receivers. For each data row it then fills a
 * message template from that row's variables, clones it once per receiver, and wraps each clone in
 * a WarnMessageItem that carries link data. Results go back onto the shared WarnMessage, in
 * MessageEntityList and in UserWarnMessageCollection keyed by receiver id.
 */
using Kingdee.BOS.App.Core.Warn.MessageLink;
using Kingdee.BOS.App.Core.Warn.Parser;
using Kingdee.BOS.BusinessEntity.BusinessFlow;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Metadata.QueryElement;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Core.Warn;
using Kingdee.BOS.Core.Warn.Message;
using Kingdee.BOS.Core.Warn.PlugIn.Args;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Util;
using Kingdee.BOS.WorkflowMember;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using MessageType = Kingdee.BOS.BusinessEntity.BusinessFlow.MessageType;

namespace Kingdee.BOS.App.Core.Warn.Builder
{
    public class WarnMessageBuilder : IWarnMessageItemBuilder
    {
        public ParsingContext ParsingContext { get; private set; }

        public WarnMessage WarnMessage
        {
            get { return this.ParsingContext.WarnMessage; }
        }

        public IMessageLinkParser MessageLinkParser { get; private set; }

        /// <summary>
        /// Holds the solution-level variables and derives a variable dictionary for each row; the
        /// permission subclass reuses the same instance.
        /// </summary>
        public WarnMessageVariableContianer WarnMessageVariableContianer;

        internal WarnMessageBuilder(ParsingContext parsingContext)
        {
            this.ParsingContext = parsingContext;
            WarnMessageVariableContianer = new WarnMessageVariableContianer(
                parsingContext.WarnMessage.WarnSolutionVariableValues,
                WarnMessage.MessageVariablies.ToArray(),
                this.ParsingContext.WarnSolutionMetadata,
                this.ParsingContext.WarnDataSourceMetadata,
                this.ParsingContext.WarnSolutionDynamicData);
            this.MessageLinkParser = new MessageLinkPaserProvider().GetLinkParser(parsingContext);

            // The log locale takes priority over the user locale; when both are null the container
            // keeps whatever LCID it was created with.
            if (this.ParsingContext.Context.LogLocale != null)
            {
                this.WarnMessageVariableContianer.LCID = this.ParsingContext.Context.LogLocale.LCID;
            }
            else if (this.ParsingContext.Context.UserLocale != null)
            {
                this.WarnMessageVariableContianer.LCID = this.ParsingContext.Context.UserLocale.LCID;
            }
        }

        /// <summary>
        /// Writes the configured key fields of the row into KeyValue as a JSON object, e.g. fields
        /// ["FBillNo"] on a row whose bill number is A1 gives {"FBillNo":"A1"}. An empty field list
        /// gives an empty string instead of "{}".
        /// </summary>
        private void SetMessageEntityKeyValue(WarnRowData rowData, MessageEntity messageEntity)
        {
            List<string> lstValue = this.ParsingContext.WarnDataFiledKeyValues;
            if (lstValue.Count > 0)
            {
                var messageKeyValues = new JSONObject();
                foreach (string fieldName in lstValue)
                {
                    string value = GetDataKeyValue(rowData, fieldName);
                    messageKeyValues.Add(fieldName, value);
                }

                messageEntity.KeyValue = messageKeyValues.ToJSONString();
            }
            else
            {
                messageEntity.KeyValue = string.Empty;
            }
        }

        /// <summary>
        /// 创建消息实体列表
        /// </summary>
        /// <returns></returns>
        public virtual List<WarnMessageItem> CreateMessageItemList()
        {
            this.ParsingContext.WarnMessage.MergeTileValue = WarnMessage.MessageSetting.SendMessageRule.MergeTitleSetting;
            var variables = WarnMessageVariableContianer.WarnSolutionVariables;
            // Receivers are resolved once for the whole message before the row loop, so fixed
            // members are looked up a single time and only the variable members vary per row.
            var userMemberReceivers = GetWarnSoluctionUserMemberReciverCollection(WarnMessage);
            var warnMessageItemList = CreateReceiverWarnMessageItemList(variables, userMemberReceivers);
            // The list is stored on the shared WarnMessage as well as returned, so later stages
            // read the same items.
            this.ParsingContext.WarnMessage.MessageEntityList = warnMessageItemList;
            return this.ParsingContext.WarnMessage.MessageEntityList;
        }

        /// <summary>
        /// 创建通知消息项
        /// </summary>
        /// <param name="soluctionVariables"></param>
        /// <param name="userMemberReceivers"></param>
        private List<WarnMessageItem> CreateReceiverWarnMessageItemList(
            Dictionary<string, string> soluctionVariables,
            UserMemberReceiverCollection userMemberReceivers)
        {
            // Each row yields one item per receiver, so N rows and M receivers give up to N×M
            // items.
            var warnMessageItemList = new List<WarnMessageItem>();
            var messageObjectData = WarnMessage.WarnObjectDataCollection;
            WarnMessage.MessageVariablies.Where(x => x.IsBelongToWarnDataSource).ToArray();
            var service = new WarnMessageReceiverService();
            foreach (var rowData in messageObjectData.Rows)
            {
                // Row variables combine the solution values with this row's data-source values,
                // and they feed both the text substitution and the variable receiver lookup.
                var variables = WarnMessageVariableContianer.GetDataSourceRowVariables(rowData);

                // A fresh mobile message per row is needed because CreateMessageEntity fills in
                // default text and adds styles to it; sharing one object would mix one row's
                // substitutions into the next.
                var moblieMessage = CreateMoblieMessage();
                // The entity is built and substituted once per row and then cloned per receiver,
                // which avoids repeating the text substitution for every person.
                var warnMessageEntity = this.CreateMessageEntity(variables, rowData, moblieMessage, true);
                if (warnMessageEntity == null)
                {
                    continue;
                }

                // 合并已指定人员与已变量人员
                var memberList = userMemberReceivers.UserMembers.ToList();
                // Variable receivers are resolved against this row's variables, so different rows
                // can reach different people. They are then merged with the fixed members.
                var rowVariableMembers = service.GetVariablesReceivers(this.ParsingContext.Context, userMemberReceivers.UserVariableMembers, variables);
                memberList = WarnMessageReceiverService.MergerUserMemgerListAndDistinctId(memberList, rowVariableMembers);
                foreach (var member in memberList)
                {
                    // long.Parse throws on a non-numeric member id, which aborts building the
                    // whole list.
                    long id = long.Parse(member.Id);
                    // Cloning gives each receiver its own ReceiverId and display name without
                    // changing the shared row template.
                    var messageItem = warnMessageEntity.Clone() as MessageEntity;
                    messageItem.ReceiverId = id;
                    messageItem.ReceiversDisp = member.Name;
                    var warnMessageItem = CreateWarnMessageItem(rowData, messageItem, moblieMessage);
                    warnMessageItemList.Add(warnMessageItem);
                    this.WarnMessage.UserWarnMessageCollection.Add(id, warnMessageItem);
                }
            }

            return warnMessageItemList;
        }

        /// <summary>
        /// Builds one unsent message from the message settings. It gets a new sequential GUID and
        /// the current time, and the sender is set only when configured. With isSetTitle false,
        /// only the ids, time, sender and KeyValue are filled.
        /// </summary>
        public MessageEntity CreateMessageEntity(Dictionary<string, string> variables, WarnRowData rowData, WarnMobileMessage mobileMessage, bool isSetTitle = true)
        {
            var vmSolution = WarnMessage.MessageSetting.WarnMessageSetDataObject;
            var warnMessageEntity = (MessageEntity)new DynamicObject(MessageEntity.MessageEntityType);
            warnMessageEntity.CreateTime = DateTime.Now;
            warnMessageEntity.MessageId = SequentialGuid.NewGuid().ToString();

            var senderName = vmSolution["Sender_Id"];
            if (senderName != null)
            {
                // The sender id is stored as a string in the setting object and is parsed to int
                // here; non-numeric text throws.
                warnMessageEntity.SenderId = int.Parse(vmSolution["Sender_Id"].ToString());
            }

            if (isSetTitle)
            {
                warnMessageEntity.MsgType = MessageType.严斑系统消息;
                warnMessageEntity.ObjectTypeId = this.ParsingContext.WarnObjectBusinessInfo.GetForm().Id;
                warnMessageEntity.Title = (vmSolution["Title"] ?? "").ToString();
                warnMessageEntity.Content = (vmSolution["Content"] ?? "").ToString();
                warnMessageEntity.AttachData = this.ParsingContext.WarnSchedule.WarnId;

                // Content gets the link parser's format conversion before variable substitution,
                // so link markers that contain braces are already converted when placeholders are
                // replaced.
                if (MessageLinkParser != null)
                {
                    warnMessageEntity.Content = MessageLinkParser.ConvertLinkContentFormat(warnMessageEntity.Content);
                }

                // Substitution is skipped unless a brace appears in the title or content, so
                // plain-text templates pass through untouched.
                if ((warnMessageEntity.Title.Contains("{") || warnMessageEntity.Content.Contains("{"))
                    && WarnMessage.MessageVariablies != null && variables != null)
                {
                    var aricth = new ArithmeticGoalString();

                    // Mobile title and content default to the unsubstituted desktop template only
                    // when left blank, so mobile text goes through the same substitutions below.
                    if (mobileMessage != null)
                    {
                        if (string.IsNullOrWhiteSpace(mobileMessage.Title))
                        {
                            mobileMessage.Title = warnMessageEntity.Title;
                        }

                        if (string.IsNullOrWhiteSpace(mobileMessage.Content))
                        {
                            mobileMessage.Content = warnMessageEntity.Content;
                        }
                    }

                    // Two passes run in order. ArithmeticGoalString evaluates the template against
                    // the variables first, then any keys still present are replaced literally by
                    // ParseVariaToMobileStyle.
                    warnMessageEntity.Title = aricth.DoIt(WarnMessage, warnMessageEntity.Title, variables, mobileMessage, true);
                    warnMessageEntity.Content = aricth.DoIt(WarnMessage, warnMessageEntity.Content, variables, mobileMessage, false);

                    warnMessageEntity.Title = ParseVariaToMobileStyle(warnMessageEntity.Title, variables, mobileMessage, true);

                    warnMessageEntity.Content = ParseVariaToMobileStyle(warnMessageEntity.Content, variables, mobileMessage, false);
                }
            }

            // KeyValue is set whatever isSetTitle is, so every entity carries its row's key
            // fields.
            this.SetMessageEntityKeyValue(rowData, warnMessageEntity);
            return warnMessageEntity;
        }

        private DynamicObject[] GetWarnSolutionData()
        {
            var pkFieldName = this.ParsingContext.WarnSolutionBusinessInfo.GetForm().PkFieldName;
            QueryInfo queryInfo = new QueryInfo(this.ParsingContext.WarnSolutionBusinessInfo);

            var helper = new WarnHelper(
                this.ParsingContext.Context,
                this.ParsingContext.WarnObjectBusinessInfo,
                this.ParsingContext.WarnDataSourceMetadata,
                this.ParsingContext.WarnSolutionBusinessInfo);

            var filterClause = helper.CreateFilterParam(WarnMessage.MessageVariablies.Where(x => !x.IsBelongToWarnDataSource),
                pkFieldName + "='" + (Convert.ToString(this.ParsingContext.WarnSchedule.WarnId) ?? string.Empty).Replace("'", "''") + "'",
                queryInfo);

            return helper.LoadDynamicObjectData(queryInfo, filterClause);
        }

        /// <summary>
        /// Replaces every variable key found in the text with its value and records a mobile style
        /// for it. For example, "Order {No}" with {"{No}":"A1"} gives "Order A1". Replacements
        /// happen one after another on the changing string, so an inserted value can be matched by
        /// a later key.
        /// </summary>
        public string ParseVariaToMobileStyle(String sourceStr, Dictionary<string, string> variables, WarnMobileMessage mobileMessage, bool isTitle)
        {
            if (sourceStr.Contains("{"))
            {
                foreach (var key in variables.Keys)
                {
                    if (sourceStr.Contains(key))
                    {
                        sourceStr = sourceStr.Replace(key, variables[key]);
                        WarnParserHelper.AddWarnMobileMessageStyle(mobileMessage, key, variables[key], isTitle);
                    }
                }
            }

            return sourceStr;
        }

        /// <summary>
        /// Returns null when the message is not sent to mobile. Otherwise it returns a new object
        /// seeded with the message's mobile title, content and styles.
        /// </summary>
        protected virtual WarnMobileMessage CreateMoblieMessage()
        {
            WarnMobileMessage mobileMessage = null;
            if (this.WarnMessage.IsSendMobileMessage
                && mobileMessage == null)
            {
                mobileMessage = new WarnMobileMessage(this.WarnMessage.MobileStyles)
                {
                    Title = this.WarnMessage.MobileTitle,
                    Content = this.WarnMessage.MobileContent,
                    IsMobileStyleByAppSelf = this.WarnMessage.IsMobileStyleByAppSelf,
                };
            }

            return mobileMessage;
        }

        /// <summary>
        /// 创建消息项
        /// </summary>
        /// <param name="messageEntity"></param>
        /// <returns></returns>
        protected virtual WarnMessageItem CreateWarnMessageItem(WarnRowData rowData, MessageEntity messageEntity, WarnMobileMessage mobileMessage)
        {
            // The link parser first rewrites the content with this row's link, and the link JSON
            // is then taken from the rewritten content. Its entries are merged into the item's
            // DataKeyValues.
            JSONObject jsonValue = null;
            if (MessageLinkParser != null)
            {
                messageEntity.Content = MessageLinkParser.GetLinkContent(messageEntity.Content, rowData);
                jsonValue = MessageLinkParser.GetLinkJson(messageEntity.Content, rowData);
            }

            var warnMsgItem = new WarnMessageItem(rowData, messageEntity)
            {
                Level = this.ParsingContext.WarnSchedule.Level,
                MobileMessage = mobileMessage,
            };
            if (jsonValue != null)
            {
                MessageLinkUtils.AddItemToJsonObject(jsonValue, warnMsgItem.DataKeyValues);
            }
            return warnMsgItem;
        }

        /// <summary>
        /// Lets plug-ins see the row, the solution data and the message before an item is built.
        /// </summary>
        protected virtual void BeforeBuildWarnMessageItemEventArgs(WarnRowData rowData)
        {
            this.ParsingContext.PlugInProxy.BeforeBuildMessageItem(
            new BeforeBuildMessageItemEventArgs(rowData, this.ParsingContext.WarnSoultionData, WarnMessage, this.ParsingContext.Context));
        }

        protected virtual void AfterBuildWarnMessageItemEventArgs(WarnMessageItem warnMessageItem)
        {
            // 插件修改了关键字消息体，这里合并
            MessageEntity messageEntity = warnMessageItem.MessageEntity as MessageEntity;
            // KeyValue is captured before the plug-in runs so that keys the plug-in adds can be
            // told apart from the original ones when merging into DataKeyValues.
            var key = messageEntity.KeyValue;            

            this.ParsingContext.PlugInProxy.AfterBuildMessageItem(new AfterBuildMessageItemEventArgs(warnMessageItem, this.ParsingContext.WarnSoultionData, WarnMessage, this.ParsingContext.Context));

            // 增加新建的key的值，注意合并时不能改变原来keyvalue的值
            MessageItemKeyValueUtils.AddNewkeyValueToJson(key, messageEntity.KeyValue, warnMessageItem.DataKeyValues);
        }

        /// <summary>
        /// Resolves the context's configured receivers into fixed users and user variables; the
        /// variable ones still need row data to become real users.
        /// </summary>
        internal UserMemberReceiverCollection GetWarnSoluctionUserMemberReciverCollection(WarnMessage warnMessage)
        {
            // 员工变量解析
            var warnMessageService = new WarnMessageReceiverService();
            return warnMessageService.GeUserMemberReceiverCollection(this.ParsingContext.Context, this.ParsingContext.ReceiverMembers);
        }

        private bool SetVariableMemberValue(IMember member, Dictionary<string, string> variables)
        {
            string strFormat = "{{{0}}}_Code";
            string strKey = string.Format(strFormat, member.Id);
            if (variables.ContainsKey(strKey))
            {
                WarnParserHelper.SetPropertyField(member, "IdWarpper", variables[strKey]);
                return true;
            }
            return false;
        }

        /// <summary>
        /// For dynamic-object rows the field name is checked against the row's property names,
        /// ignoring case. A missing field falls back to "fidentityid", so "FBILLNO" matches a
        /// "FBillNo" property, while an unknown name reads the identity column. Null values become
        /// an empty string.
        /// </summary>
        private string GetDataKeyValue(WarnRowData rowData, string fieldName)
        {
            if (rowData is WarnRowDynamicObject)
            {
                var fields = (rowData as WarnRowDynamicObject).DataRow.DynamicObjectType.Properties.Cast<DynamicProperty>()
                    .Select(x => x.Name.ToUpperInvariant()).ToList();

                if (!fields.Contains(fieldName.ToUpperInvariant()))
                {
                    fieldName = "fidentityid";
                }
            }

            return (rowData[fieldName] ?? "").ToString();
        }
    }
}
