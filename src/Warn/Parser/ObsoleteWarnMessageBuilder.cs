/*
 * Turns a warn schedule's already-loaded result rows into warn message items, one for each
 * receiver. The constructor builds a variable container from the parsing context's warn message,
 * solution metadata and solution data, and picks the locale used when formatting variables.
 * CreateWarnMessageItemList resolves the solution's fixed receivers. For each result row it then
 * builds one MessageEntity through CreateMessageEntity, which reads title and content from the
 * message settings, substitutes the row's variables and writes the row's key fields as JSON. That
 * entity is cloned once per receiver, and the items are stored back on the context's WarnMessage.
 */
using System.Linq;
using Kingdee.BOS.BusinessEntity.BusinessFlow;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Metadata.QueryElement;
using Kingdee.BOS.Core.Permission;
using Kingdee.BOS.Core.Permission.Objects;
using Kingdee.BOS.Core.Report;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Core.Warn.Message;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Util;
using Kingdee.BOS.WorkflowMember;
using System;
using System.Collections.Generic;
using System.Data;

namespace Kingdee.BOS.App.Core.Warn.Parser
{

    /// <summary>
    /// replace withe <see cref="Builder.WarnMessageBuilder"/>
    /// </summary>
    [Obsolete("replace withe Kingdee.BOS.App.Core.Warn.Builder.WarnMessageBuilder")]
    internal class ObsoleteWarnMessageBuilder
    {

        #region WarnMessageBuilderVariable

        /// <summary>
        /// 预警消息变量容器
        /// </summary>
        public WarnMessageVariableContianer WarnMessageVariableContianer;

        /// <summary>
        /// 提醒解析上下文
        /// </summary>
        public ParsingContext ParsingContext { get; private set; }

        /// <summary>
        /// 解析预警消息预警方案
        /// </summary>
        public WarnMessage WarnMessage
        {
            get { return this.ParsingContext.WarnMessage; }
        }

        #endregion WarnMessageBuilderVariable

        #region Construcure

        /// <summary>
        /// Reads parsingContext.WarnMessage and its MessageVariablies immediately, so both must be
        /// non-null; ToArray on a null variable list throws ArgumentNullException.
        /// </summary>
        internal ObsoleteWarnMessageBuilder(ParsingContext parsingContext)
        {
            this.ParsingContext = parsingContext;
            this.WarnMessageVariableContianer = new WarnMessageVariableContianer(
                parsingContext.WarnMessage.WarnSolutionVariableValues,
                WarnMessage.MessageVariablies.ToArray(),
                this.ParsingContext.WarnSolutionMetadata,
                this.ParsingContext.WarnDataSourceMetadata,
                this.ParsingContext.WarnSolutionDynamicData);

            // The log locale wins over the user locale; when both are null the container keeps
            // whatever LCID it started with.
            if (this.ParsingContext.Context.LogLocale != null)
            {
                this.WarnMessageVariableContianer.LCID = this.ParsingContext.Context.LogLocale.LCID;
            }
            else
            {
                if (this.ParsingContext.Context.UserLocale != null)
                {
                    this.WarnMessageVariableContianer.LCID = this.ParsingContext.Context.UserLocale.LCID;
                }
            }
        }

        #endregion Construcure

        #region Method

        /// <summary>
        /// Stores the row's key fields as a JSON object string on the entity, for example
        /// {"FID":"1001"} when the key field list holds only FID and the row's value is 1001.
        /// </summary>
        private void SetMessageEntityKeyValue(WarnRowData rowData, MessageEntity messageEntity)
        {
            List<string> warnDataFiledKeyValues = this.ParsingContext.WarnDataFiledKeyValues;
            // No configured key fields gives an empty string rather than an empty JSON object.
            if (warnDataFiledKeyValues.Count == 0)
            {
                messageEntity.KeyValue = string.Empty;
                return;
            }
            JSONObject jSONObject = new JSONObject();
            foreach (string text in warnDataFiledKeyValues)
            {
                string dataKeyValue = this.GetDataKeyValue(rowData, text);
                ((Dictionary<string, object>)jSONObject).Add(text, dataKeyValue);
            }
            // A field name listed twice would make Dictionary.Add throw before this point, so the
            // key field list must hold distinct names.
            messageEntity.KeyValue = jSONObject.ToJSONString();
        }

        /// <summary>
        /// 创建预警消息实体
        /// </summary>
        /// <returns>消息实体集合</returns>
        public virtual List<WarnMessageItem> CreateWarnMessageItemList()
        {
            //预警消息设置 项设置为
            this.ParsingContext.WarnMessage.MergeTileValue = WarnMessage.MessageSetting.SendMessageRule.MergeTitleSetting;

            // 获取预警中消息API数据变量信息
            Dictionary<string, string> soluctionVariables = this.WarnMessageVariableContianer.WarnSolutionVariables;

            //获取预警方案的用户接收者信息
            UserMemberReceiverCollection userMemberReceivers = new WarnMessageReceiverService().GeUserMemberReceiverCollection(this.ParsingContext.Context, this.ParsingContext.ReceiverMembers);

            //生成预警消息条目
            List<WarnMessageItem> warnMessageItemList = CreateReceiverWarnMessageItemList(soluctionVariables, userMemberReceivers);

            // Stored on the context so later steps see the same list, and the stored list is what
            // gets returned.
            this.ParsingContext.WarnMessage.MessageEntityList = warnMessageItemList;

            return this.ParsingContext.WarnMessage.MessageEntityList;
        }

        /// <summary>
        /// 创建接收人预警消息条目
        /// </summary>
        private List<WarnMessageItem> CreateReceiverWarnMessageItemList(Dictionary<string, string> soluctionVariables, UserMemberReceiverCollection userMemberReceivers)
        {
            // Builds items from the rows already held on WarnMessage; every receiver of a row gets
            // the same message text, with no per-user data check.
            List<WarnMessageItem> result = new List<WarnMessageItem>();

            //预警返回的数据集对象 ，在同一用户的验证下，可能返回多个数据
            WarnObjectDataCollection resutRows = this.WarnMessage.WarnObjectDataCollection;

            //获取预警消息中与数据源相关的变量
            this.WarnMessage.MessageVariablies.Where(x => x.IsBelongToWarnDataSource).ToArray();

            WarnMessageReceiverService service = new WarnMessageReceiverService();

            //user receiver
            foreach (WarnRowData dataRow in resutRows.Rows)
            {
                // Row variables feed both the text substitution and the lookup of receivers named
                // by variables.
                Dictionary<string, string> messageVariables = this.WarnMessageVariableContianer.GetDataSourceRowVariables(dataRow);
                WarnMobileMessage mobileMessage = null;
                if (this.WarnMessage.IsSendMobileMessage && mobileMessage == null)
                {
                    // The mobile template starts from the warn message's own mobile title and
                    // content; CreateMessageEntity fills blanks and adds styles for substituted
                    // variables.
                    mobileMessage = new WarnMobileMessage(this.WarnMessage.MobileStyles)
                    {
                        Title = WarnMessage.MobileTitle,
                        Content = WarnMessage.MobileContent,
                        IsMobileStyleByAppSelf = WarnMessage.IsMobileStyleByAppSelf
                    };
                }

                // Built once per row and then cloned per receiver, so title and content
                // substitution runs once per row rather than once per user.
                MessageEntity baseMessage = this.CreateMessageEntity(messageVariables, dataRow, mobileMessage);
                if (baseMessage != null)
                {
                    //合并与去重
                    List<UserMember> allUserMemger = userMemberReceivers.UserMembers.ToList();
                    // Receivers named by variables are resolved per row, so different rows can
                    // reach different users.
                    List<UserMember> userMembers = service.GetVariablesReceivers(this.ParsingContext.Context, userMemberReceivers.UserVariableMembers, messageVariables);
                    // Merging removes duplicate ids, so a user who is both a fixed receiver and
                    // named by a variable receives this row only once.
                    allUserMemger = WarnMessageReceiverService.MergerUserMemgerListAndDistinctId(allUserMemger, userMembers);

                    foreach (IMember item in allUserMemger)
                    {
                        // Member ids must be numeric; long.Parse throws on anything else and
                        // aborts the whole list.
                        long userid = long.Parse(item.Id);
                        // Each receiver gets its own clone so setting ReceiverId and ReceiversDisp
                        // does not overwrite the base message shared by the other receivers.
                        MessageEntity baseMessageclone = baseMessage.Clone() as MessageEntity;
                        baseMessageclone.ReceiverId = userid;
                        baseMessageclone.ReceiversDisp = item.Name;
                        // The mobile message object is not cloned, so all receivers of one row
                        // share the same instance.
                        WarnMessageItem warnMessageItem = new WarnMessageItem(dataRow, baseMessageclone)
                        {
                            Level = ParsingContext.WarnSchedule.Level,
                            MobileMessage = mobileMessage
                        };
                        result.Add(warnMessageItem);
                        // Also indexed by user id so messages can be looked up per receiver.
                        this.WarnMessage.UserWarnMessageCollection.Add(userid, warnMessageItem);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// 创建通知实体
        /// </summary>        
        /// <param name="variables">数据变量</param>
        /// <param name="rowData">数据行</param>
        /// <returns>消息实体</returns>
        public MessageEntity CreateMessageEntity(Dictionary<string, string> variables, WarnRowData rowData, WarnMobileMessage mobileMessage, bool isSetTitle = true)
        {
            // When isSetTitle is false, only id, time, sender and key value are set; type, form
            // id, title, content and attach data stay unset.
            DynamicObject warnMessageConetnt = WarnMessage.MessageSetting.WarnMessageSetDataObject;
            // Each call creates a fresh entity with a new sequential message id and the current
            // local time.
            MessageEntity messageFlow = (MessageEntity)new DynamicObject(MessageEntity.MessageEntityType);
            messageFlow.CreateTime = DateTime.Now;
            //消息流id
            messageFlow.MessageId = SequentialGuid.NewGuid().ToString();
            //从数据库查询的预警消息的用户Id
            if (warnMessageConetnt["Sender_Id"] != null)
            {
                // The stored sender value must parse as an int; a non-numeric value makes
                // int.Parse throw.
                messageFlow.SenderId = int.Parse(warnMessageConetnt["Sender_Id"].ToString());
            }

            if (isSetTitle)
            {
                messageFlow.MsgType = MessageType.Warn;
                messageFlow.ObjectTypeId = this.ParsingContext.WarnObjectBusinessInfo.GetForm().Id;
                // Null title or content becomes an empty string, so the Contains checks below
                // cannot fail on null.
                messageFlow.Title = (warnMessageConetnt["Title"] ?? "").ToString();
                messageFlow.Content = (warnMessageConetnt["Content"] ?? "").ToString();
                messageFlow.AttachData = this.ParsingContext.WarnSchedule.WarnId;
                // Substitution only runs when either text contains a brace, because variables
                // appear as brace-wrapped placeholders.
                if (messageFlow.Title.Contains("{") || messageFlow.Content.Contains("{"))
                {
                    if (WarnMessage.MessageVariablies != null && variables != null)
                    {
                        ArithmeticGoalString archimedesFormulaTrack = new ArithmeticGoalString();
                        // Blank mobile title or content is filled from the message text before
                        // substitution, so the mobile template receives the same placeholders and
                        // gets styled below.
                        if (mobileMessage != null)
                        {
                            if (string.IsNullOrWhiteSpace(mobileMessage.Title))
                            {
                                mobileMessage.Title = messageFlow.Title;
                            }
                            if (string.IsNullOrWhiteSpace(mobileMessage.Content))
                            {
                                mobileMessage.Content = messageFlow.Content;
                            }
                        }
                        // Each text goes through the formula pass first and the plain placeholder
                        // replacement second; the final argument marks title versus content for
                        // mobile styling.
                        messageFlow.Title = archimedesFormulaTrack.DoIt(WarnMessage, messageFlow.Title, variables, mobileMessage, true);
                        messageFlow.Content = archimedesFormulaTrack.DoIt(WarnMessage, messageFlow.Content, variables, mobileMessage, false);

                        messageFlow.Title = this.ParseVariaToMobileStyle(messageFlow.Title, variables, mobileMessage, true);
                        messageFlow.Content = this.ParseVariaToMobileStyle(messageFlow.Content, variables, mobileMessage, false);
                    }
                }
            }

            // Runs in both modes, so every entity carries its row's key values.
            this.SetMessageEntityKeyValue(rowData, messageFlow);

            return messageFlow;
        }

        /// <summary>
        /// 获取预警方案对象
        /// </summary>
        /// <returns>预警方案对象</returns>
        private DynamicObject[] GetWarnSolutionData()
        {
            //获取解析消息变量所需参数
            string warnSolutionDataSourcePKField = this.ParsingContext.WarnSolutionBusinessInfo.GetForm().PkFieldName;

            //查询预警方案
            QueryInfo queryInfo = new QueryInfo(this.ParsingContext.WarnSolutionBusinessInfo);

            // Loads the warn solution's own record, with only the variables that do not come from
            // the data source; the filter matches the solution primary key against the schedule's
            // WarnId.
            WarnHelper warnHelper = new WarnHelper(this.ParsingContext.Context, this.ParsingContext.WarnObjectBusinessInfo, this.ParsingContext.WarnDataSourceMetadata, this.ParsingContext.WarnSolutionBusinessInfo);
            SqlBuilderParameter filterParameter = warnHelper.CreateFilterParam(WarnMessage.MessageVariablies.Where(x => !x.IsBelongToWarnDataSource), warnSolutionDataSourcePKField + "='" + this.ParsingContext.WarnSchedule.WarnId + "'", queryInfo);

            return warnHelper.LoadDynamicObjectData(queryInfo, filterParameter);
        }

        /// <summary>
        /// 解析变量到移动消息模板
        /// </summary>
        /// <param name="sourceStr">标题Or内容</param>
        /// <param name="variables">变量值</param>
        /// <param name="mobileMessage">移动消息模板</param>
        /// <param name="isTitle">是否为标题</param>
        /// <returns></returns>
        public string ParseVariaToMobileStyle(string sourceStr, Dictionary<string, string> variables, WarnMobileMessage mobileMessage, bool isTitle)
        {
            // Each key that occurs anywhere in the text is replaced by its value, for example key
            // {A} with value 5 turns "Qty {A}" into "Qty 5".
            if (sourceStr.Contains("{"))
            {
                foreach (string key in variables.Keys)
                {
                    if (sourceStr.Contains(key))
                    {
                        // Every occurrence of the key is replaced, and the same key and value are
                        // recorded as a mobile style for the title or the content.
                        sourceStr = sourceStr.Replace(key, variables[key]);
                        WarnParserHelper.AddWarnMobileMessageStyle(mobileMessage, key, variables[key], isTitle);
                    }
                }
            }
            return sourceStr;
        }

        /// <summary>
        /// 获取预警方案对象收件人集合
        /// </summary>
        /// <param name="warnMessage">预警消息</param>
        /// <returns>收件人member集合</returns>
        internal UserMemberReceiverCollection GetWarnSoluctionUserMemberReciverCollection(WarnMessage warnMessage)
            => new WarnMessageReceiverService().GeUserMemberReceiverCollection(this.ParsingContext.Context, this.ParsingContext.ReceiverMembers);

        /// <summary>
        /// 设置集合值
        /// </summary>
        /// <param name="member">建议收件人</param>
        /// <param name="variables">预警解析变量</param>
        /// <returns></returns>
        private bool SetVariableMemberValue(IMember member, Dictionary<string, string> variables)
        {
            // Looks for a variable keyed "{" + id + "}_Code"; a member with id X matches the key
            // {X}_Code, and its value is written into the member's IdWarpper property.
            if (variables.ContainsKey("{" + member.Id + "}_Code"))
            {
                WarnParserHelper.SetPropertyField(member, "IdWarpper", variables["{" + member.Id + "}_Code"]);
                return true;
            }
            return false;
        }

        /// <summary>
        /// 获取数据行的主键值
        /// </summary>
        /// <param name="rowData">行数据</param>
        /// <param name="fieldName">字段名称</param>
        /// <returns>数据行主键值</returns>
        private string GetDataKeyValue(WarnRowData rowData, string fieldName)
        {
            // For dynamic-object rows the field name is matched case-insensitively against the
            // row's properties.
            if (rowData is WarnRowDynamicObject)
            {
                List<string> _keyLedList = (from DynamicProperty x in ((rowData as WarnRowDynamicObject).DataRow.DynamicObjectType.Properties) select x.Name.ToUpperInvariant()).ToList();
                if (!_keyLedList.Contains(fieldName.ToUpperInvariant()))
                {
                    // A key field the row does not have falls back to fidentityid.
                    fieldName = "fidentityid";
                }
            }
            // A null field value yields an empty string.
            return (rowData[fieldName] ?? "").ToString();
        }

        #endregion Method
    }
}
