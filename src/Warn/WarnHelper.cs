using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using Kingdee.BOS.BusinessEntity.BusinessFlow;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Contracts.Messages;
using Kingdee.BOS.Contracts.Workflow;
using Kingdee.BOS.Core.CommonFilter;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Metadata.QueryElement;
using Kingdee.BOS.Core.Metadata.StatusElement;
using Kingdee.BOS.Core.Permission;
using Kingdee.BOS.Core.Report;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Core.Warn;
using Kingdee.BOS.Core.Warn.Message;
using Kingdee.BOS.Core.Warn.PlugIn;
using Kingdee.BOS.Core.Warn.PlugIn.Args;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Log;
using Kingdee.BOS.Msg;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using Kingdee.BOS.WorkflowMember;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Kingdee.BOS.App.Core.Warn
{
    /// <summary>
    /// 监控消息工具帮助类。不能在初始化时即初始化好属性值，需要的属性请后续添加
    /// </summary>
    public partial class WarnHelper : IWarnHelper
    {
        #region 属性字段
        public Context Context { get; set; }
        /// <summary>
        /// 监控方案元数据
        /// </summary>
        public BusinessInfo WarnObjectBusinessInfo { get; set; }
        /// <summary>
        /// Metadata of the warning solution form; GetWarnSolutionData queries it by primary key to
        /// supply values for variables that do not belong to the data source.
        /// </summary>
        public BusinessInfo WarnSolutionBusinessInfo { get; set; }
        /// <summary>
        /// 预警数据来源的元数据（业务对象、报表、列表、树形列表，普通动态表单未做支持）
        /// </summary>
        public FormMetadata WarnDataSourceMetadata
        {
            get { return warnDataSourceMetadata; }
            // Assigning also recomputes IsDataSourceReport, whose setter may add the primary key
            // field name, so a null value cannot be assigned here.
            set
            {
                warnDataSourceMetadata = value;
                // Form element type 900 is what marks the source as a report; CreateRptParams also
                // maps 900 to a plain RptParams.
                IsDataSourceReport = (warnDataSourceMetadata.BusinessInfo.GetForm() as Form).ElementType == 900;
            }
        }
        /// <summary>
        /// Field names selected on every data-source query and serialized into each message's
        /// KeyValue JSON; for non-report sources the form's primary key field is added
        /// automatically.
        /// </summary>
        public List<string> WarnDataKeyValueFieldNames
        {
            get { return warnDataKeyValueFieldNames; }
            set { warnDataKeyValueFieldNames = value; }
        }
        /// <summary>
        /// 是否是报表 ，使用DataRow存储数据
        /// </summary>
        public bool IsDataSourceReport
        {
            get { return isDataSourceReport; }
            // Only a false value changes the key list, and the Contains check keeps repeated
            // assignments from adding the primary key field twice. Setting true leaves any earlier
            // entry in place.
            set
            {
                isDataSourceReport = value;
                if (!isDataSourceReport)
                {
                    // Reads warnDataSourceMetadata directly, so that field must already be set;
                    // the public setter guarantees this by assigning it first.
                    string fieldName = warnDataSourceMetadata.BusinessInfo.GetForm().PkFieldName;
                    if (!WarnDataKeyValueFieldNames.Contains(fieldName))
                    {
                        WarnDataKeyValueFieldNames.Add(fieldName);
                    }
                }
            }
        }
        /// <summary>
        /// Initialized at declaration because the property setters run inside the constructor and
        /// append to this list before anything else could create it.
        /// </summary>
        private List<string> warnDataKeyValueFieldNames = new List<string>();
        private FormMetadata warnDataSourceMetadata;
        private bool isDataSourceReport;
        /// <summary>
        /// Cached once SetBeforeParseWarnMessageForMobile reads it. An empty string also counts as
        /// cached, but a missing system parameter leaves it null, so the next call loads it again.
        /// </summary>
        private string fCloudServiceHost;
        #endregion

        #region 构造函数
        /// <summary>
        /// The order matters: WarnDataSourceMetadata is assigned through its setter, which sets the
        /// report flag and the primary key list before any query is built.
        /// </summary>
        public WarnHelper(Context ctx,
            BusinessInfo warnObjectBusinessInfo, FormMetadata warnDataSourceMetadata, BusinessInfo warnSolutionBusinessInfo)
        {
            this.Context = ctx;
            this.WarnObjectBusinessInfo = warnObjectBusinessInfo;
            this.WarnDataSourceMetadata = warnDataSourceMetadata;
            WarnSolutionBusinessInfo = warnSolutionBusinessInfo;
        }

        #endregion

        #region 业务方法
        /// <summary>
        /// 获取监控数据
        /// </summary>
        public DynamicObject[] LoadDynamicObjectData(QueryInfo queryInfo, SqlBuilderParameter sqlBuilderParameter)
        {
            // Builds the SELECT from the query info and parameters, runs it, and then loads
            // reference objects into the same rows, so base-data properties can be read from the
            // returned objects.
            IDBService dbService = ServiceHelper.GetService<IDBService>();
            ListSqlBuilderDT builder = new ListSqlBuilderDT(this.Context, queryInfo, sqlBuilderParameter, "");
            string sqlString = builder.BuildSqlForQuery();

            DynamicObject[] rows = dbService.ExecuteDynamicObject(this.Context, sqlString, builder.DynamicObjectType)
                .ToArray();
            dbService.LoadReferenceObject(this.Context, rows, builder.DynamicObjectType, false);
            return rows;
        }

        /// <summary>
        /// Selects the key fields plus every field that the given message variables need. A blank
        /// filter leaves the filter clause unset, so all rows are returned. SetSelectEntityTables
        /// must run after SelectedFieldKeys is assigned, because it reads that list.
        /// </summary>
        public SqlBuilderParameter CreateFilterParam(IEnumerable<WarnMessageVeriable> messageVariablies, string filterString,
            QueryInfo queryInfo)
        {
            // A fresh list is used because GetSelectFieldKeys removes and appends entries in
            // place; passing WarnDataKeyValueFieldNames itself would change the helper's key list.
            List<string> selectFieldKeys = new List<string>();
            //只查本预警数据源需要的字段
            //预警数据需要的字段
            selectFieldKeys.AddRange(WarnDataKeyValueFieldNames);
            //消息变量选择字段
            List<string> selectFieldList = GetSelectFieldKeys(selectFieldKeys, messageVariablies);
            //创建筛选器
            SqlBuilderParameter sqlBuilderParameter = new SqlBuilderParameter();
            if (!StringUtils.IsEmpty(filterString))
            {
                sqlBuilderParameter.FilterClauseWihtKey = filterString;
            }
            sqlBuilderParameter.SelectedFieldKeys = selectFieldList;
            SetSelectEntityTables(queryInfo, sqlBuilderParameter);
            return sqlBuilderParameter;
        }

        private static void SetSelectEntityTables(QueryInfo queryInfo, SqlBuilderParameter sqlBuilderParameter)
        {
            // Keeps only the query's select fields whose FieldName equals a selected key ignoring
            // case and that have an entity table, and reduces them to distinct table keys.
            IEnumerable<string> allEntityTableKeys = queryInfo.SelectFields
                .Where(x => (sqlBuilderParameter.SelectedFieldKeys.Count(key => key.EqualsIgnoreCase(x.FieldName)) > 0) &&
                            x.EntityTable != null).ToList().Select(x => x.EntityTable.Key)
                .Distinct();
            // The parameter may arrive without a table list; creating it here lets the loop below
            // append to it.
            if (sqlBuilderParameter.SelectEntityTables == null)
            {
                sqlBuilderParameter.SelectEntityTables = new List<EntityTable>();
            }
            //不加下面的代码，必须关系解析不到，报错
            IEnumerable<EntityTable> entityTables = queryInfo.EntityTables.Where(x => allEntityTableKeys.Contains(x.Key));
            foreach (var item in entityTables)
            {
                // The Contains check prevents the same entity table from being added twice when
                // the parameter already lists it.
                if (!sqlBuilderParameter.SelectEntityTables.Contains(item))
                {
                    sqlBuilderParameter.SelectEntityTables.Add(item);
                }
            }
        }

        /// <summary>
        /// Returns the list untouched, duplicates included, when there are no variables. Otherwise
        /// it first removes case-insensitive duplicates in place, keeping the first one. It then
        /// appends each variable's field and, for base-data fields, "field.SrcDisplayFieldName".
        /// Example: ["FID","fid"] with a base-data variable FMaterialId whose display field is
        /// FName becomes ["FID","FMaterialId","FMaterialId.FName"].
        /// </summary>
        private List<string> GetSelectFieldKeys(List<string> list, IEnumerable<WarnMessageVeriable> messageVariablies)
        {
            if (ListUtils.IsEmpty(messageVariablies))
            {
                return list;
            }
            List<string> fields = new List<string>();
            //去重
            for (int i = 0; i < list.Count; i++)
            {
                string item = list[i].ToLowerInvariant();
                if (fields.Contains(item))
                {
                    // Stepping i back after RemoveAt rechecks the element that shifted into this
                    // slot; without it, the item after a duplicate would be skipped.
                    list.RemoveAt(i);
                    i--;
                    continue;
                }
                fields.Add(item);
            }
            foreach (WarnMessageVeriable veriable in messageVariablies)
            {
                // Despite its name, this holds the original casing. Only the lookup set stores
                // lower-case forms, while the list keeps the spelling the variable gave.
                string itemKeyLower = veriable.FiledName;
                if (!fields.Contains(itemKeyLower.ToLowerInvariant()))
                {
                    fields.Add(itemKeyLower.ToLowerInvariant());
                    list.Add(itemKeyLower);
                }
                if (veriable.IsBaseDataField)
                {
                    itemKeyLower = itemKeyLower + "." + veriable.SrcDisplayFieldName;
                    if (!fields.Contains(itemKeyLower.ToLowerInvariant()))
                    {
                        fields.Add(itemKeyLower.ToLowerInvariant());
                        list.Add(itemKeyLower);
                    }
                }

            }
            return list;
        }

        public DataTable LoadReportData(BusinessInfo info, RptParams filter)
        {
            ISysReportService service = ServiceHelper.GetService<ISysReportService>();
            DataTable table = service.GetData(this.Context, info, filter,true);
            return table;
        }

        /// <summary>
        /// Builds report parameters for the whole result, starting at row 0 with EndRow -1, and
        /// uses the given filter string. A form without its own filter object falls back to
        /// BOS_CommonFilter. CustomFilter gets a new, empty DynamicObject of that filter form's
        /// type, loaded from metadata on each call.
        /// </summary>
        public RptParams CreateReportFilterParam(BusinessInfo info, string filterString)
        {
            RptParams param = CreateRptParams(info.GetForm().ModeTypeSubId);
            param.FormId = info.GetForm().Id;
            param.EndRow = -1;
            param.StartRow = 0;
            param.FilterParameter = new FilterParameter(filterString);
            string filterObject = info.GetForm().FilterObject;
            if (StringUtils.IsEmpty(filterObject))
            {
                filterObject = "BOS_CommonFilter";
            }
            param.FilterParameter.CustomFilter = new DynamicObject(GetFormMetadata(filterObject).BusinessInfo.GetDynamicObjectType());
            return param;
        }

        /// <summary>
        /// Maps the report form's sub-type to a parameter class: 902 gives MoveRptParams, 901 gives
        /// TreeRptParams, and 900, 903 or any other value gives a plain RptParams.
        /// </summary>
        private RptParams CreateRptParams(int modeTypeSubId)
        {
            switch (modeTypeSubId)
            {
                case 900:
                case 903:
                    return new RptParams();
                case 902:
                    return new MoveRptParams();
                case 901:
                    return new TreeRptParams();
                default:
                    return new RptParams();
            }
        }

        /// <summary>
        /// Calling AddWarnSolutionVariableValues here fills
        /// e.WarnMessage.WarnSolutionVariableValues once, before the per-row loop; each row's
        /// CreateVariableValues then copies from that cache instead of querying again.
        /// </summary>
        public List<WarnMessageItem> CreateMessageEntityList(AfterParseWarnMessageEventArgs e)
        {
            Dictionary<string, string> variables = new Dictionary<string, string>();
            AddWarnSolutionVariableValues(e, variables);
            // The merge-title setting from the send rule is copied onto the message so later merge
            // handling can read it from the message itself.
            e.WarnMessage.MergeTileValue = e.WarnMessage.MessageSetting.SendMessageRule.MergeTitleSetting;
            if (IsDataSourceReport) //Report
            {
                return CreateReportMessageEntitys(e);
            }
            else //Bill List TreeList
            {
                return CreateBillMessageEntitys(e);
            }
        }

        /// <summary>
        /// For each data row it builds that row's variables and creates one message per resolved
        /// receiver. The first receiver's entity is built from the message settings, and every
        /// later receiver gets a clone of it, so substitution runs once per row.
        /// </summary>
        private List<WarnMessageItem> CreateBillMessageEntitys(AfterParseWarnMessageEventArgs e)
        {
            List<WarnMessageItem> messageEntitys = new List<WarnMessageItem>();
            var rows = e.WarnMessage.WarnObjectDynamicObjects;
            MessageEntity messageEntity = null;
            foreach (DynamicObject row in rows)
            {
                Dictionary<string, string> variables = CreateVariableValues(e, row);
                // Resetting to null makes the first receiver of each row build a fresh entity;
                // otherwise it would clone the previous row's already substituted text.
                messageEntity = null;
                WarnMobileMessage warnMobileMessage = null;
                foreach (IMember user in GetInsideMessageReceiverIds(e.WarnMessage, variables))
                {
                    if (e.WarnMessage.IsSendMobileMessage)
                    {
                        if (warnMobileMessage == null)
                        {
                            warnMobileMessage = new WarnMobileMessage(e.WarnMessage.MobileStyles) { Title = e.WarnMessage.MobileTitle, Content = e.WarnMessage.MobileContent, IsMobileStyleByAppSelf = e.WarnMessage.IsMobileStyleByAppSelf };
                        }
                    }
                    // The previous entity is passed in so CreateMessageEntity clones it and
                    // changes only the receiver, the time, the id and KeyValue.
                    messageEntity = CreateMessageEntity(variables, e, row, messageEntity, user, warnMobileMessage);
                    SetMessageEntity(messageEntity, row, e.WarnMessage.MessageSetting.WarnMessageSetDataObject);
                    if (messageEntity != null)
                    {
                        // Each item pairs the source row with its entity, takes the schedule's
                        // level and carries the row's shared mobile message, or null when mobile
                        // sending is off.
                        messageEntitys.Add(new WarnMessageItem(row, messageEntity) { Level = (e.WarnSchedule.Level), MobileMessage = warnMobileMessage });
                    }
                }
            }
            return messageEntitys;
        }

        /// <summary>
        /// Report counterpart of CreateBillMessageEntitys, iterating DataRows; a missing report
        /// table yields an empty list.
        /// </summary>
        private List<WarnMessageItem> CreateReportMessageEntitys(AfterParseWarnMessageEventArgs e)
        {
            List<WarnMessageItem> messageEntitys = new List<WarnMessageItem>();
            var table = e.WarnMessage.WarnObjectSysReportData;
            if (table != null)
            {
                MessageEntity messageEntity = null;
                foreach (DataRow row in table.Rows)
                {
                    Dictionary<string, string> variables = CreateVariableValues(e, row);
                    messageEntity = null;
                    WarnMobileMessage warnMobileMessage = null;
                    foreach (IMember user in GetInsideMessageReceiverIds(e.WarnMessage, variables))
                    {
                        // As in the bill path, all receivers of the same data row share one
                        // mobile message instance.
                        if (e.WarnMessage.IsSendMobileMessage && warnMobileMessage == null)
                        {
                            warnMobileMessage = new WarnMobileMessage(e.WarnMessage.MobileStyles) { Title = e.WarnMessage.MobileTitle, Content = e.WarnMessage.MobileContent, IsMobileStyleByAppSelf = e.WarnMessage.IsMobileStyleByAppSelf };
                        }
                        messageEntity = CreateMessageEntity(variables, e, row, messageEntity, user, warnMobileMessage);
                        SetMessageEntity(messageEntity, row, e.WarnMessage.MessageSetting.WarnMessageSetDataObject);
                        if (messageEntity != null)
                        {
                            messageEntitys.Add(new WarnMessageItem(row, messageEntity) { Level = (e.WarnSchedule.Level), MobileMessage = warnMobileMessage });
                        }
                    }
                }
            }
            return messageEntitys;
        }

        /// <summary>
        /// 获取站内消息的接收者列表
        /// </summary>
        /// <param name="warnMessage"></param>
        /// <returns></returns>
        internal List<UserMember> GetInsideMessageReceiverIds(WarnMessage warnMessage, Dictionary<string, string> variables)
        {
            List<UserMember> messageReceiverList = new List<UserMember>();
            List<IMember> receivers = new List<IMember>();
            WarnMessageSetting settings = warnMessage.MessageSetting;
            receivers.AddRange(settings.Receivers.Receivers);
            if (settings.MailAddReceivers != null && settings.MailAddReceivers.Receivers != null)
            {
                receivers.AddRange(settings.MailAddReceivers.Receivers);
            }
            if (receivers.Count > 0)
            {
                int i;
                string itemType;
                for (i = 0; i < receivers.Count; i++)
                {
                    itemType = receivers[i].GetType().ToString();
                    // The runtime type name is matched as a lower-case substring, so any member
                    // type whose name contains either text is treated as variable-bound.
                    if (itemType.ToLowerInvariant().Contains("reportlinememeber") || itemType.ToLowerInvariant().Contains("variablemember"))
                    {
                        if (!UpdateVariableValue(receivers[i], variables))
                        {
                            // A member whose variable has no value for this row is removed, and i
                            // steps back so the element that shifted down is not skipped.
                            receivers.RemoveAt(i);
                            i--;
                        }
                    }
                }
                if (receivers.Count == 0)
                {
                    return messageReceiverList;
                }
                IUserRepository userRepository = ServiceHelper.GetService<IUserRepository>();
                List<UserMember> memberList = userRepository.GetUserList(this.Context, receivers);
                if (memberList == null)
                {
                    return messageReceiverList;
                }
                foreach (var member in memberList)
                {
                    //存在相同用户，可能是gutluser 遍历相同用户id，
                    //有类型传递先后顺序，gutl 会将非 普通用户类型的合并：变量 用户组
                    if (messageReceiverList.Count(x => x.Id == member.Id) == 0)
                    {
                        messageReceiverList.Add(member);
                    }
                }
            }
            return messageReceiverList;
        }

        /// <summary>
        /// 更新变量成员的消息变量值
        /// </summary>
        /// <param name="member"></param>
        /// <param name="variables"></param>
        /// <returns></returns>
        private bool UpdateVariableValue(dynamic member, Dictionary<string, string> variables)
        {
            if (variables.ContainsKey("{" + member.Id + "}_Code"))
            {
                member.IdWarpper = variables["{" + member.Id + "}_Code"];
                return true;
            }
            return false;
        }
        /// <summary>
        /// 生成站内消息体
        /// </summary>
        /// <param name="variables"></param>
        /// <param name="e"></param>
        /// <param name="data"></param>
        /// <param name="oldEntity"></param>
        /// <returns></returns>
        public MessageEntity CreateMessageEntity<T>(Dictionary<string, string> variables, AfterParseWarnMessageEventArgs e, T data, MessageEntity oldEntity, IMember user, WarnMobileMessage mobileMessage)
        {
            DynamicObject msgSet = e.WarnMessage.MessageSetting.WarnMessageSetDataObject;
            MessageEntity messageEntity = oldEntity != null ? (MessageEntity)oldEntity.Clone() : (MessageEntity)new DynamicObject(MessageEntity.MessageEntityType);
            messageEntity.CreateTime = DateTime.Now;
            messageEntity.MessageId = SequentialGuid.NewGuid().ToString();
            if (oldEntity == null && msgSet["Sender_Id"] != null)
            {
                // The sender is set only on the first entity of a row; clones inherit it.
                // int.Parse throws if the stored sender is not an integer.
                messageEntity.SenderId = int.Parse(msgSet["Sender_Id"].ToString());
            }
            if (user != null)
            {
                // The user id is parsed as a long, so a non-numeric id throws here.
                messageEntity.ReceiverId = long.Parse(user.Id);
                messageEntity.ReceiversDisp = user.Name;
            }
            if (oldEntity == null)
            {
                messageEntity.MsgType = Kingdee.BOS.BusinessEntity.BusinessFlow.MessageType.PersonalMsg;
                messageEntity.ObjectTypeId = WarnObjectBusinessInfo.GetForm().Id;
                messageEntity.Title = (msgSet["Title"] ?? "").ToString();
                messageEntity.Content = (msgSet["Content"] ?? "").ToString();
                messageEntity.AttachData = e.WarnSchedule.WarnId;
                if (messageEntity.Title.Contains("{") || messageEntity.Content.Contains("{"))
                {
                    if (e.WarnMessage.MessageVariablies != null)
                    {
                        if (variables == null)
                        {
                            variables = CreateVariableValues(e, data);
                        }
                        ArithmeticGoalString arithmeticGoalString = new ArithmeticGoalString();
                        // The mobile title and content default to the raw templates before
                        // substitution, so ParseVariable and AddWarnMobileMessageStyle can later
                        // replace the same placeholders in the mobile text.
                        if (mobileMessage != null)
                        {
                            if (string.IsNullOrWhiteSpace(mobileMessage.Title))
                            {
                                mobileMessage.Title = messageEntity.Title;
                            }
                            if (string.IsNullOrWhiteSpace(mobileMessage.Content))
                            {
                                mobileMessage.Content = messageEntity.Content;
                            }
                        }
                        messageEntity.Title = arithmeticGoalString.DoIt(e.WarnMessage, messageEntity.Title, variables, mobileMessage, true);
                        messageEntity.Content = arithmeticGoalString.DoIt(e.WarnMessage, messageEntity.Content, variables, mobileMessage, false);

                        messageEntity.Title = ParseVariable(messageEntity.Title, variables, mobileMessage, true);
                        messageEntity.Content = ParseVariable(messageEntity.Content, variables, mobileMessage, false);
                    }
                }
            }
            SetMessageEntityKeyValue(data, messageEntity);
            return messageEntity;
        }

        /// <summary>
        /// Writes a JSON object that maps each key field name to this row's value, for example
        /// {"FID":"100001"}. With no key fields, KeyValue is left unset.
        /// </summary>
        private void SetMessageEntityKeyValue<T>(T data, MessageEntity messageEntity)
        {
            int predefinedKeyCount = WarnDataKeyValueFieldNames.Count;
            if (predefinedKeyCount == 0)
            {
                return;
            }
            JSONObject keyValue = new JSONObject();
            foreach (var column in WarnDataKeyValueFieldNames)
            {
                string value = GetDataKeyValue<T>(data, column);
                keyValue.Add(column, value);
            }
            messageEntity.KeyValue = keyValue.ToJSONString();
        }

        /// <summary>
        /// For DynamicObject data, a field name that is not a property of the object, compared
        /// ignoring case, is replaced by "fidentityid". The read then follows IsDataSourceReport
        /// rather than the data's runtime type: non-report sources index a DynamicObject, and
        /// report sources index a DataRow.
        /// </summary>
        private string GetDataKeyValue<T1>(dynamic data, string fieldName)
        {
            if (data is DynamicObject)
            {
                DynamicObject obj = data as DynamicObject;
                List<string> flds = obj.DynamicObjectType.Properties.Cast<DynamicProperty>().Select(x => x.Name.ToUpperInvariant()).ToList();
                if (!flds.Contains(fieldName.ToUpperInvariant()))
                { fieldName = "fidentityid"; }
            }

            if (!IsDataSourceReport)
                return ((data as DynamicObject)[fieldName] ?? "").ToString();
            {
                return ((data as DataRow)[fieldName] ?? "").ToString();
            }
        }
        /// <summary>
        /// 创建变量值对,第一次调用，如果外部变量的取值是来自当前预警数据行，则第一次调用会出错
        /// </summary>
        /// <param name="e"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public Dictionary<string, string> CreateVariableValues<T>(AfterParseWarnMessageEventArgs e, T data)
        {
            Dictionary<string, string> variables = new Dictionary<string, string>();
            AddWarnSolutionVariableValues(e, variables);
            AddVariableValues(variables, data, e.WarnMessage.MessageVariablies.Where(x => x.IsBelongToWarnDataSource).ToArray(), WarnDataSourceMetadata.BusinessInfo);
            return variables;
        }

        /// <summary>
        /// Loads the solution-level variable values only while the cache on the WarnMessage is
        /// empty, and uses them only when the solution query returns exactly one row. The "Forgs"
        /// variable is excluded. An empty result leaves the cache empty, so the next call queries
        /// again. Dictionary.Add throws if the caller's dictionary already holds one of these keys.
        /// </summary>
        public void AddWarnSolutionVariableValues(AfterParseWarnMessageEventArgs e, Dictionary<string, string> variables)
        {
            if (e.WarnMessage.WarnSolutionVariableValues.Count == 0)
            {
                DynamicObject[] warnSolutionDataRows = GetWarnSolutionData(e);
                if (warnSolutionDataRows.Length == 1)
                {
                    AddVariableValues(e.WarnMessage.WarnSolutionVariableValues, warnSolutionDataRows[0],
                        e.WarnMessage.MessageVariablies.Where(x => !x.IsBelongToWarnDataSource && x.Key != "Forgs").
                            ToArray(), WarnSolutionBusinessInfo);
                }
            }

            foreach (var item in e.WarnMessage.WarnSolutionVariableValues)
            {
                variables.Add(item.Key, item.Value);
            }
        }

        /// <summary>
        /// 备用
        /// </summary>
        /// <param name="variables"></param>
        /// <param name="data"></param>
        /// <param name="messageVariablies"></param>
        /// <param name="info"></param>
        private void AddVariableValues(Dictionary<string, string> variables, DataRow data,
            WarnMessageVeriable[] messageVariablies, BusinessInfo info)
        {
            foreach (var messageVariable in messageVariablies)
            {
                string fieldName = messageVariable.FiledName;
                if (info.ContainsKey(fieldName))
                {
                    string value = string.Empty;
                    string key = "{" + messageVariable.Key + "}";
                    value = (data[fieldName] ?? "").ToString();
                    variables[key] = value;
                }
            }
        }

        /// <summary>
        /// DataRow data is matched against the row's table columns. DynamicObject data is matched
        /// against the business info, and sequence variables are always accepted. Base-data
        /// variables take their display value from GetRefValue and also write "{Key}_Code" from the
        /// "&lt;field&gt;_Id" property when it exists. Decimal fields are formatted by
        /// GetFormatListCellValueValue, and other fields use the raw value.
        /// </summary>
        private void AddVariableValues<T>(Dictionary<string, string> variables, T data, WarnMessageVeriable[] messageVariablies, BusinessInfo info)
        {
            if (data is DataRow)
            {
                DataRow dataRow = data as DataRow;
                foreach (WarnMessageVeriable messageVariable in messageVariablies)
                {
                    string fieldName = messageVariable.FiledName;
                    if (dataRow.Table.Columns.Contains(fieldName))
                    {
                        string value = string.Empty;
                        string key = string.Empty;
                        key = "{" + messageVariable.Key + "}";
                        value = ((data as DataRow)[fieldName] ?? "").ToString();
                        variables[key] = value;
                    }
                }
            }
            else
            {
                foreach (WarnMessageVeriable veriable in messageVariablies)
                {
                    string key = veriable.FiledName;
                    if (info.ContainsKey(key) || veriable.IsFSeq)
                    {
                        string value = string.Empty;
                        string strKey = "{" + veriable.Key + "}";
                        DynamicObject dataObject = (data as DynamicObject);
                        if (veriable.IsBaseDataField)
                        {
                            value = GetRefValue(dataObject, veriable, info);
                            if (dataObject.DynamicObjectType.Properties.Contains(key + "_Id"))
                            {
                                variables[strKey + "_Code"] = (dataObject[key + "_Id"] ?? "").ToString();
                            }
                        }
                        else if (!GetFormatListCellValueValue(dataObject, veriable, info, out value))
                        {
                            value = (dataObject[key] ?? "").ToString();
                            // Bill status values are replaced by the matching status item's name,
                            // localized by LogLocale first, then UserLocale, otherwise the name's
                            // default string. First throws when no status item has this value.
                            if (veriable.IsBillStatusField)
                            {
                                if (this.Context.LogLocale != null)
                                {
                                    value = veriable.StatusItems.First(x => x.StatusValue == value).StatusName[this.Context.LogLocale.LCID];
                                }
                                else if (this.Context.UserLocale != null)
                                {
                                    value = veriable.StatusItems.First(x => x.StatusValue == value).StatusName[this.Context.UserLocale.LCID];
                                }
                                else
                                {
                                    value = (string)veriable.StatusItems.First(x => x.StatusValue == value).StatusName;
                                }
                            }
                        }
                        variables[strKey] = value;
                    }
                }
            }
        }

        /// <summary>
        /// 若是列表报表转换后的单据字段是否精度字段，且列表显示格式设置是自定义小数位数，则返回格式化后的值.
        /// 目前适用的功能有监控、预警。BD_FormatListCellValueValue
        /// </summary>
        /// <param name="data">预警的单据数据包或LST/RPT数据</param>
        /// <param name="veriable">监控字段</param>
        /// <param name="info">单据或LST/RPT的业务对象元数据</param>
        /// <param name="value">返回结果默认空</param>
        /// <returns>为true表示需要报表字段的格式化;否则返回false</returns>
        public bool GetFormatListCellValueValue(DynamicObject data,
            WarnMessageVeriable veriable, BusinessInfo info, out string value)
        {
            value = string.Empty;
            if (veriable.IsBelongToWarnDataSource)
            {
                if (veriable.Field == null)
                {
                    //1.监控字段
                    Field field = info.GetField(veriable.FiledName);
                    if (field != null)
                    {
                        veriable.Field = field;
                    }
                }
                if (veriable.Field == null)
                {
                    return false;
                }
                else
                {
                    //2.字段是否精度字段
                    if (veriable.Field is DecimalField)
                    {
                        value = (data[veriable.FiledName] ?? "").ToString();

                        value = FormatDisplayValue(info, veriable.Field as DecimalField, value, 2);

                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// 格式化数值信息(显示);包含了列表字段系统参数格式化
        /// </summary>
        /// <param name="info">业务对象元数据</param>
        /// <param name="field">列表列(字段)</param>
        /// <param name="value">值</param>
        /// <param name="iDecimal">小数位数类型</param>
        /// <returns></returns>
        private string FormatDisplayValue(BusinessInfo info, DecimalField field, string value,
            short iDecimal)
        {
            string returnValue = value;

            if (value.Trim().Length == 0)
                return returnValue;
            if (value.Length - value.IndexOf(".") - 1 != iDecimal)
            {
                value = value.Replace(",", "");
                decimal valdecimal = decimal.Parse(value);

                // When the field displays its real precision, "#.##########" drops trailing zeros,
                // so 12.50 becomes "12.5" and zero becomes "", which GetReallyPrecisionString
                // turns into "0".
                if (field.DisplayByReallyPrecision || iDecimal == -1)
                {
                    returnValue = GetReallyPrecisionString(valdecimal.ToString("#.##########"));
                }
                else
                    returnValue = string.Format("{0:F" + iDecimal + "}", valdecimal);
            }


            return returnValue;
        }

        private string GetReallyPrecisionString(string strvalue)
        {
            if (strvalue.Length == 0)
            {
                return "0";
            }

            return strvalue;
        }

        /// <summary>
        /// The filter compares the solution form's primary key with the schedule's WarnId as a
        /// quoted literal. Only the fields needed by variables outside the data source are
        /// selected.
        /// </summary>
        private DynamicObject[] GetWarnSolutionData(AfterParseWarnMessageEventArgs e)
        {
            //创建过滤器 
            string filtrString = WarnSolutionBusinessInfo.GetForm().PkFieldName + "='" + e.WarnSchedule.WarnId + "'";
            QueryInfo queryInfo = new QueryInfo(WarnSolutionBusinessInfo);
            SqlBuilderParameter sqlBuilderParameter = CreateFilterParam(e.WarnMessage.MessageVariablies.Where(x => !x.IsBelongToWarnDataSource), filtrString, queryInfo);
            //获取数据
            return LoadDynamicObjectData(queryInfo, sqlBuilderParameter);
        }

        /// <summary>
        /// Replaces every dictionary key that occurs in the text; keys already carry their braces,
        /// such as "{FBillNo}". Each key found is also passed to AddWarnMobileMessageStyle so the
        /// mobile message records the same value. Text without "{" is returned unchanged.
        /// </summary>
        public string ParseVariable(string sourceStr, Dictionary<string, string> variables, WarnMobileMessage mobileMessage, bool isTitle)
        {
            if (sourceStr.Contains("{"))
            {
                string key;
                foreach (var keyItem in variables.Keys)
                {
                    key = keyItem;
                    if (sourceStr.Contains(key))
                    {
                        sourceStr = sourceStr.Replace(key, variables[key]);
                        AddWarnMobileMessageStyle(mobileMessage, key, variables[key], isTitle);
                    }
                }
            }
            return sourceStr;
        }

        public void SetMessageEntity<T>(MessageEntity messageEntity, T data, DynamicObject msgSet)
        {
        }

        #region  元数据

        /// <summary>
        /// The `as` cast returns null when the loaded metadata is not form metadata.
        /// </summary>
        public FormMetadata GetFormMetadata(string formid)
        {
            var service = ServiceHelper.GetService<IMetaDataService>();
            var meta = service.Load(this.Context, formid, true) as FormMetadata;
            return meta;
        }

        #endregion

        #endregion


        /// <summary>
        /// Loads the warning object's metadata, reads the data source id from its WarnForm, and
        /// loads the solution metadata from BAS_WarnSolution.
        /// </summary>
        public WarnHelper(Context ctx, string warnObjcetid)
        {
            this.Context = ctx;
            FormMetadata metadata = this.GetFormMetadata(warnObjcetid);
            this.WarnObjectBusinessInfo = metadata == null ? null : metadata.BusinessInfo;
            WarnForm form = this.WarnObjectBusinessInfo.GetForm() as WarnForm;
            // Assigning the backing field skips the property setter, so IsDataSourceReport keeps
            // its default false and no primary key field name is added to
            // WarnDataKeyValueFieldNames.
            this.warnDataSourceMetadata = this.GetFormMetadata(form.DataSourceId);
            this.WarnSolutionBusinessInfo = this.GetFormMetadata("BAS_WarnSolution").BusinessInfo;
        }

        #region 寻通消息发送
        /// <summary>
        /// Returns quietly when mobile sending is off or the merge message has no receiver. It logs
        /// and returns when the account code, the key or the light-app URL is empty. Otherwise it
        /// sends one text message whose title is the warning name and whose text is the merged
        /// title. Any exception is logged and not rethrown.
        /// </summary>
        internal void SendXuntongWarnMessage(Context ctx, WarnSchedule warnSchedule, WarnMessage warnMessage, DynamicObject mergeMessage, int count)
        {
            try
            {
                if (!warnMessage.IsSendMobileMessage)
                {
                    return;
                }
                string userids = GetXunTongUserIds(ctx, mergeMessage);
                if (string.IsNullOrWhiteSpace(userids))
                {
                    return;
                }
                if (String.IsNullOrWhiteSpace(warnMessage.MobilePubAcctCode))
                {
                    Logger.Error("BOS-SendXuntongWarnMessage", "MobilePubAcctCode is Empty", new System.Exception("MobilePubAcctCode is Empty"));
                    return;
                }
                if (String.IsNullOrWhiteSpace(warnMessage.MobilePubAcctPrivateKey))
                {
                    Logger.Error("BOS-SendXuntongWarnMessage", "MobilePubAcctPrivateKey is Empty", new System.Exception("MobilePubAcctPrivateKey is Empty"));
                    return;
                }
                if (String.IsNullOrWhiteSpace(warnMessage.MobileCustomLightAppUrl))
                {
                    Logger.Error("BOS-SendXuntongWarnMessage", "MobileCustomLightAppUrl is Empty", new System.Exception("MobileCustomLightAppUrl is Empty"));
                    return;
                }
                IXunTongService xtService = ServiceHelper.GetService<IXunTongService>();
                string title = warnSchedule.WarnName;
                string Text = mergeMessage["FMergeTitle"].ToString();
                DateTime createTime = ((DateTime)mergeMessage["FCREATETIME"]);
                string datetime = createTime.ToString("yyyy-MM-dd HH:mm");
                string url = warnMessage.MobileCustomLightAppUrl;
                // Backslashes, which Path.Combine may insert when the URL is built, become forward
                // slashes. A trailing "//" loses one slash.
                url = url.Replace("\\", "/");
                if (url.EndsWith("//"))
                {
                    url = url.Substring(0, url.Length - 1);
                }
                string splitChar = "?";
                if (url.Contains(splitChar))
                {
                    splitChar = "&";
                }
                // The query string uses "?" or, when the URL already has one, "&". For example,
                // ".../WarnMsg.html" becomes ".../WarnMsg.html?ap0=<merge id>&ap1=<warn object>".
                string sendUrl = url + splitChar + String.Format("ap0={0}&ap1={1}", mergeMessage["ID"].ToString(), warnSchedule.WarnObject);

                XTSingleTextMessage textMessage = new XTSingleTextMessage()
                {
                    AppId = "YOUR_APP_ID",
                    Date = datetime,
                    IsOpenUser = false,
                    PubAcctCode = warnMessage.MobilePubAcctCode,
                    PubAcctKey = warnMessage.MobilePubAcctPrivateKey,
                    Text = Text,
                    Title = title,
                    Url = sendUrl,
                    Users = new List<string>() { userids },
                };
                xtService.SendSingleMessage(ctx, textMessage);
            }
            catch (Exception ex)
            {
                Logger.Error("BOS", ex.Message, ex);
            }
        }

        /// <summary>
        /// Chooses a conversion by substring of T's type name: names containing "string" take the
        /// token text, "int" parses an integer, and "bool" parses a boolean. A missing key, a
        /// failed parse or any other T returns defaultValue.
        /// </summary>
        private static T getObjValue<T>(JObject obj, string name, T defaultValue)
        {
            JToken outResult = null;
            if (obj.TryGetValue(name, out outResult))
            {
                object result = null;
                string typeName = typeof(T).ToString().ToLowerInvariant();
                if (typeName.Contains("string"))
                {
                    result = outResult.ToString();
                    return (T)result;
                }
                else if (typeName.Contains("int"))
                {
                    int reuslt;
                    if (int.TryParse(outResult.ToString(), out reuslt))
                    {
                        result = reuslt;
                        return (T)result;
                    }

                }
                else if (typeName.Contains("bool"))
                {
                    bool resultValue;
                    if (bool.TryParse(outResult.ToString(), out resultValue))
                    {
                        result = resultValue;
                        return (T)result;
                    }
                }
            }
            return defaultValue;
        }

        /// <summary>
        /// Reads one merge message by message id, joined with its solution, the solution's
        /// localized name and the message setting. Returns null when no row matches. The JSON holds
        /// Title (the solution name, overridden by a non-blank "header"), Status, CreateTimeString,
        /// TemplateKey, MainColor and one VariableItems entry per selected template item.
        /// </summary>
        public static JSONObject GetMobileVariableSetting(Context ctx, string fmessageid)
        {
            DynamicObject data = new DBService().ExecuteDynamicObject(ctx, @"SELECT L.FNAME, S.FMobileVarStyles,M.FCREATETIME,M.FWARNLEVEL,M.FSTATUS 
                                              FROM T_BAS_WARNMERGEMESSAGE M 
                                              INNER JOIN T_BAS_WARNSOLUTION W ON M.FWARNID=W.FID
                                              LEFT JOIN T_BAS_WARNSOLUTION_L L ON W.FID=L.FID
                                              LEFT JOIN T_BAS_WARNMESSAGESET S ON S.FID=W.FWARNMSGID 
                                              WHERE M.FMESSAGEID=@FMESSAGEID", null, null, CommandType.Text,
                new SqlParam("@FMESSAGEID", KDDbType.String, fmessageid)).FirstOrDefault();
            if (data != null)
            {
                string essage = (data["FMobileVarStyles"] ?? "").ToString();
                JSONObject result = new JSONObject();
                JSONArray items = new JSONArray();
                result["VariableItems"] = items;
                result["Title"] = (data["FNAME"] ?? "").ToString();
                result["Status"] = (data["FSTATUS"] ?? "").ToString();
                DateTime temp = DateTime.Parse(data["FCREATETIME"].ToString());
                string createdate = temp.ToString("yyyy-MM-dd HH:mm");
                result["CreateTimeString"] = createdate;
                if (!string.IsNullOrWhiteSpace(essage))
                {
                    JObject jsBody = (JObject)JsonConvert.DeserializeObject(essage);
                    var templateitems = jsBody["variableitems"] as JArray;
                    string title = getObjValue(jsBody, "header", "");
                    if (!string.IsNullOrWhiteSpace(title))
                    {
                        result["Title"] = title;
                    }
                    result["TemplateKey"] = getObjValue(jsBody, "templatekey", "");
                    string maincolor = getObjValue(jsBody, "maincolor", "");
                    // A 9-character color containing "#" keeps "#" plus the six characters from
                    // index 3, so "#FF336699" becomes "#336699".
                    if (maincolor.Length == 9 && maincolor.Contains("#"))
                    {
                        maincolor = "#" + maincolor.Substring(3, 6);
                    }
                    result["MainColor"] = maincolor;
                    foreach (JObject item in templateitems)
                    {
                        if (getObjValue(item, "isselected", false))
                        {
                            JObject resultItem = new JObject();
                            // Keys are wrapped in braces so they match the variable keys used in
                            // ParseVariable and the mobile styles.
                            resultItem["Key"] = "{" + getObjValue(item, "id", "") + "}";
                            resultItem["ForeColor"] = getObjValue(item, "forecolor", "");
                            resultItem["Caption"] = getObjValue(item, "header", "");
                            resultItem["Index"] = getObjValue(item, "index", "");
                            items.Add(resultItem);
                        }
                    }
                }
                return result;
            }
            return null;
        }

        /// <summary>
        /// Acts only when the send modes include the MOBILE flag. It marks the message for mobile
        /// sending and loads the solution's message setting. From that setting it takes the public
        /// account id and the selected variable styles, or marks the style as app-defined when
        /// there is no setting or no style text. It then fills account code and key and the service
        /// host, and builds the light-app URL. Exceptions are logged and swallowed.
        /// </summary>
        public void SetBeforeParseWarnMessageForMobile(Context ctx, BeforeParseWarnMessageEventArgs args)
        {
            try
            {
                WarnSolutionMessageType type = args.WarnMessage.MessageSetting.SendModes;
                bool isset = (type & WarnSolutionMessageType.MOBILE) != 0;
                if (isset)
                {
                    args.WarnMessage.IsSendMobileMessage = true;
                    DynamicObject obj = new DBService().ExecuteDynamicObject(ctx, @"SELECT S.* FROM T_BAS_WARNMESSAGESET S INNER JOIN T_BAS_WARNSOLUTION W ON S.FID=W.FWARNMSGID WHERE W.FID=@FWARNID", null, null, CommandType.Text,
                        new SqlParam("@FWARNID", KDDbType.String, args.WarnSchedule.WarnId)).FirstOrDefault();
                    long mobilePubAccountId = 0;//之前id是数据库的key类型，实际返回的是字典文本,移动端发送无法接受key为空字符串，修改为0
                    if (obj != null)
                    {
                        //1.监控方案发送消息设置的APP及消息模板
                        long.TryParse((obj["FMobilePubAcctount"] ?? "").ToString(), out mobilePubAccountId);
                        string warnMessageSerialized = (obj["FMobileVarStyles"] ?? "").ToString();
                        if (string.IsNullOrWhiteSpace(warnMessageSerialized))
                        {
                            args.WarnMessage.IsMobileStyleByAppSelf = true;
                        }
                        else
                        {
                            JObject jsBody = (JObject)JsonConvert.DeserializeObject(warnMessageSerialized);
                            var templateitems = jsBody["variableitems"] as JArray;
                            foreach (JObject item in templateitems)
                            {
                                if (getObjValue(item, "isselected", false))
                                {
                                    WarnMobileMessageStyle style = new WarnMobileMessageStyle();
                                    style.Caption = getObjValue(item, "header", "");
                                    style.Key = "{" + getObjValue(item, "id", "") + "}";
                                    style.ForeColor = getObjValue(item, "forecolor", "");
                                    style.IsTitle = getObjValue(item, "istitle", false);
                                    style.VariableType = getObjValue(item, "variabletype", "");
                                    // A style is skipped when one with the same Key and IsTitle
                                    // flag is already present, so repeated calls do not duplicate
                                    // it.
                                    var existingitem = args.WarnMessage.MobileStyles.FirstOrDefault(x => x.Key == style.Key && x.IsTitle == style.IsTitle);
                                    if (existingitem == null)
                                    {
                                        args.WarnMessage.MobileStyles.Add(style);
                                    }
                                }

                            }
                        }
                    }
                    else
                    {
                        args.WarnMessage.IsMobileStyleByAppSelf = true;
                    }

                    //2.公众号相关
                    PublicAccountService service = new PublicAccountService();
                    DynamicObject account = service.GetPublicAccountByID(ctx, mobilePubAccountId);
                    if (account != null)
                    {
                        args.WarnMessage.MobilePubAcctCode = (account["ACCOUNTID"] ?? "").ToString();
                        args.WarnMessage.MobilePubAcctPrivateKey = (account["ACCOUNTKEY"] ?? "").ToString();

                    }
                    if (fCloudServiceHost == null)
                    {
                        SystemParameterService systemParameterService = new SystemParameterService();
                        var systemParameter = systemParameterService.Load(this.Context, 0, 0, "BOS_XunTongConfig", 0, true);
                        if (systemParameter == null)
                        {
                            // Returning here also skips setting MobileServiceHost and the
                            // light-app URL, which leaves SendXuntongWarnMessage to stop at its
                            // empty-URL check.
                            return;
                        }
                        fCloudServiceHost = (systemParameter["FCloudServiceHost"] ?? "").ToString();
                    }
                    args.WarnMessage.MobileServiceHost = fCloudServiceHost;
                    if (!string.IsNullOrWhiteSpace(fCloudServiceHost))
                    {
                        args.WarnMessage.MobileCustomLightAppUrl = Path.Combine(fCloudServiceHost, string.Format("LightApps/BAS/warn/WarnMsg.html"));
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("BOS-SetBeforeParseWarnMessageForMobile", ex.Message, ex);
            }
        }

        /// <summary>
        /// Does nothing without a mobile message. A style matching the key and title flag gets the
        /// raw Value and a DisplayValue formatted by VariableType. Money uses "{0:n}", so 1234.5
        /// gives "1,234.50" under an en-US culture. ShortDateTime uses "yyyy-MM-dd", and
        /// LongDateTime adds the time. Values that fail to parse are kept as is. Without a match,
        /// app-defined styles get a new entry, and otherwise the placeholder is replaced in the
        /// mobile title or content.
        /// </summary>
        public static void AddWarnMobileMessageStyle(WarnMobileMessage mobileMessage, string key, string value, bool isTitle)
        {
            if (mobileMessage == null)
            {
                return;
            }
            WarnMobileMessageStyle style = mobileMessage.Styles.FirstOrDefault(x => x.Key == key && x.IsTitle == isTitle);
            value = value ?? "";
            if (style != null)
            {
                style.Value = value;
                switch (style.VariableType)
                {
                    case "Money":
                        double resultValue;
                        if (double.TryParse(value, out resultValue))
                        {
                            value = string.Format("{0:n}", resultValue);
                        }
                        break;
                    case "ShortDateTime":
                        DateTime result;
                        if (DateTime.TryParse(value, out result))
                        {
                            value = result.ToString("yyyy-MM-dd");
                        }
                        break;
                    case "LongDateTime":
                        DateTime result1;
                        if (DateTime.TryParse(value, out result1))
                        {
                            value = result1.ToString("yyyy-MM-dd HH:mm:ss");
                        }
                        break;
                    default:
                        break;
                }
                style.DisplayValue = value;
            }
            else
            {
                if (mobileMessage.IsMobileStyleByAppSelf)
                {
                    style = new WarnMobileMessageStyle() { Key = key, IsTitle = isTitle, Value = value, DisplayValue = value };
                    mobileMessage.Styles.Add(style);
                }
                else
                {
                    if (isTitle)
                    {
                        mobileMessage.Title = mobileMessage.Title.Replace(key, value);
                    }
                    else
                    {
                        mobileMessage.Content = mobileMessage.Content.Replace(key, value);
                    }
                }
            }
        }

        /// <summary>
        /// Pairs messageList[i] with messageEntitys[i] by index, so the two lists must be aligned
        /// and messageEntitys must be at least as long. Rows go into a DataTable whose four string
        /// columns match the insert statement's parameters, and everything is written in one bulk
        /// insert.
        /// </summary>
        public static void RecordMobileWarnDetailMessage(Context ctx, List<WarnMessageItem> messageEntitys, List<DynamicObject> messageList)
        {
            DataTable table = new DataTable("T_BAS_WARNMOBILEMESSAGE");
            DataColumn col = new DataColumn();
            col.DataType = typeof(string);
            col.ColumnName = "FID";
            table.Columns.Add(col);
            col = new DataColumn();
            col.DataType = typeof(string);
            col.ColumnName = "FTITLE";
            table.Columns.Add(col);
            col = new DataColumn();
            col.DataType = typeof(string);
            col.ColumnName = "FCONTENT";
            table.Columns.Add(col);
            col = new DataColumn();
            col.DataType = typeof(string);
            col.ColumnName = "FFORMATVALUE";
            table.Columns.Add(col);

            string sqlString = "INSERT INTO T_BAS_WARNMOBILEMESSAGE(FID,FTITLE,FCONTENT,FFORMATVALUE) VALUES (@FID,@FTITLE,@FCONTENT,@FFORMATVALUE)";

            for (int i = 0; i < messageList.Count; i++)
            {
                if (messageEntitys[i].MobileMessage == null)
                {
                    // Returning here ends the method before BulkInserts, so no row from this call
                    // is written.
                    return;
                }
                string id = (messageList[i]["ID"]).ToString();
                if (!string.IsNullOrWhiteSpace(id))
                {
                    messageEntitys[i].MobileMessage.Id = id;
                    DataRow row = table.NewRow();
                    string result = messageEntitys[i].MobileMessage.ToJson().ToJSONString();
                    row["FID"] = id;
                    // Title and content are stored only when the mobile message's JSON is blank;
                    // otherwise both are empty and the full JSON goes to FFORMATVALUE.
                    row["FTITLE"] = string.IsNullOrWhiteSpace(result) ? messageEntitys[i].MobileMessage.Title : "";
                    row["FCONTENT"] = string.IsNullOrWhiteSpace(result) ? messageEntitys[i].MobileMessage.Content : "";
                    row["FFORMATVALUE"] = messageEntitys[i].MobileMessage.ToJson().ToJSONString();
                    table.Rows.Add(row);
                }
            }
            Kingdee.BOS.App.Data.DBUtils.BulkInserts(ctx, sqlString, string.Empty, table);
        }

        /// <summary>
        /// Reads FMonitorPubAcctCode from the BOS_XunTongConfig system parameter.
        /// </summary>
        private string GetXunTongPublicNum()
        {
            SystemParameterService service = new SystemParameterService();
            var obj = service.Load(this.Context, 0, 0, "BOS_XunTongConfig", 0, true);
            //FMonitorPubAcctCode 监控方案公众号Code
            return (obj["FMonitorPubAcctCode"]).ToString();
        }

        /// <summary>
        /// The receiver column of the merge message is returned as the user id string and sent as
        /// the single entry of the message's user list.
        /// </summary>
        private string GetXunTongUserIds(Context ctx, DynamicObject mergeMessages)
        {
            return (mergeMessages["FRECEIVERID"]).ToString();
        }
        #endregion

        #region 消息记录相关操作

        /// <summary>
        /// Returns each mobile detail row joined with its inside message row on FID, limited to the
        /// given message id.
        /// </summary>
        public static DynamicObjectCollection GetWarnMessageDetails(Context ctx, string fmessageid)
        {
            return Kingdee.BOS.App.Data.DBUtils.ExecuteDynamicObject(ctx, @"select m.*,i.FMESSAGEID,i.FKEYVALUE,i.FWARNLEVEL,i.FPROCESSSTATUS,i.FPROCESSPERSONID from  T_BAS_WARNMOBILEMESSAGE m inner join T_BAS_WARNINSIDEMESSAGE i on i.FID=m.FID where i.FMESSAGEID=@FMESSAGEID",
                null, null, CommandType.Text, new SqlParam("@FMESSAGEID", KDDbType.String, fmessageid));
        }

        #endregion

        /// <summary>
        /// 检查当前用户是否有操作权限
        /// </summary>
        /// <param name="strPermissionItemIs"></param>
        /// <returns></returns>
        public bool CheckPermission(string strPermissionItemIs)
        {
            if (strPermissionItemIs == null || strPermissionItemIs == string.Empty)
            {
                return true;
            }
            BusinessInfo businessInfo = this.WarnDataSourceMetadata.BusinessInfo;
            BusinessObject permissionObject = new BusinessObject
            {
                Id = businessInfo.GetForm().Id,
                pkId = "",
                PermissionControl = businessInfo.GetForm().SupportPermissionControl,
                SubSystemId = "",
                UserId = Context.UserId
            };
            PermissionAuthResult permissionAuth = ServiceHelper.GetService<IPermissionService>().FuncPermissionAuth(this.Context, permissionObject, strPermissionItemIs);
            if (!permissionAuth.PermissionAuth)
            {
                return true;
            }
            if (!permissionAuth.Passed)
            {
                return false;
            }
            return true;
        }

        private bool CheckProcessPermission(out string msg)
        {
            msg = "";
            // Plug-ins receive fresh args here and may set the permission item and the failure
            // text; with no plug-in setting them, CheckPermission sees an empty item and passes.
            BeforeProcessWarnMessageEventArgs beforeArg = new BeforeProcessWarnMessageEventArgs();
            this.CreateWarnMessagePlugInProxy().FireBeforeProcessWarnMessage(beforeArg);
            if (!this.CheckPermission(beforeArg.PermissionItemId))
            {
                string messageStr = beforeArg.PermissionCheckFailedMessage;
                if (messageStr == string.Empty)
                {
                    messageStr = ResManager.LoadKDString("您无权限处理此监控消息!", "002014030024333", SubSystemType.BOS);
                }
                msg = messageStr;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Fails with a message only when every passed message is already processed, comparing
        /// counts. Otherwise it removes the processed ones from sourceids in place, changing the
        /// caller's list. For example, 3 messages with 1 processed leave 2 and return true.
        /// </summary>
        private bool CheckMessageProcessStatus(List<WarnInsideMessage> sourceids, List<WarnInsideMessage> isProcessList, out string msg)
        {
            msg = string.Empty;
            if (isProcessList.Count == sourceids.Count)
            {
                msg = ResManager.LoadKDString("所选监控消息记录都已被处理，您无需再处理",
                    "002014030024334", SubSystemType.BOS);
                return false;
            }

            if (isProcessList.Count > 0)
            {
                for (int i = 0; i < sourceids.Count; i++)
                {
                    if (isProcessList.Count(x => x.Id == sourceids[i].Id) > 0)
                    {
                        sourceids.Remove(sourceids[i]);
                        i--;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Fires the process plug-ins. A plug-in summary message that is to be shown stops
        /// processing with that text. A successful result that no plug-in claimed stops with "no
        /// need to process". In both cases the status is not updated.
        /// </summary>
        private bool DoPlugInPrecess(IOperationResult result, ProcessWarnMessageEventArgs args, out string msg)
        {
            msg = "";
            this.CreateWarnMessagePlugInProxy().FireProcessWarnMessage(args);
            if (result.CustomMessageModel != null && !string.IsNullOrEmpty(result.CustomMessageModel.SummaryMessage)
                && result.IsShowMessage)
            {
                msg = result.CustomMessageModel.SummaryMessage;
                return false;
            }
            if (!args.IsProcessByPlugin && result.IsSuccess)
            {
                msg = ResManager.LoadKDString("监控消息无需处理！", "002014030026183", SubSystemType.BOS);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Success ids start as the non-empty PK values in the operation result, which
        /// GetMessageEventArgs seeded with the already-processed messages. When the result
        /// succeeded and its entry count still equals the processed count, every remaining message
        /// in sourceids is treated as successful instead. The collected ids are then written as
        /// processed.
        /// </summary>
        private void UpdateProcessStatus(List<WarnInsideMessage> sourceids, List<WarnInsideMessage> isProcessList, IOperationResult result, ProcessWarnMessageEventArgs args, out string msg)
        {
            msg = "";
            List<string> success = args.Result.OperateResult.Select(x => x.PKValue.ToString()).Where(x => !string.IsNullOrEmpty(x)).ToList();
            if (result.IsSuccess && args.Result.OperateResult.Count == isProcessList.Count && result.IsSuccess)
            {
                success = sourceids.Select(x => x.Id).ToList();
            }
            if (success.Count > 0)
            {
                WarnWriter warnWriter = new WarnWriter(this.Context);
                warnWriter.UpdateProcessStatus(this.Context, success);
            }
        }

        /// <summary>
        /// When the result is not already shown, the per-operation messages are joined with CRLF;
        /// with none, a localized success or failure text is used.
        /// </summary>
        private void ShowProcessStatusMessage(ProcessWarnMessageEventArgs args, out string msg)
        {
            msg = "";
            if (!args.Result.IsShowMessage)
            {
                StringBuilder info = new StringBuilder();
                foreach (OperateResult item in args.Result.OperateResult)
                {
                    info.Append(item.Message).Append("\r\n");
                }
                if (string.IsNullOrEmpty(info.ToString()))
                {
                    info.Append(args.Result.IsSuccess
                        ? ResManager.LoadKDString("所选监控消息处理成功", "002014030024336", SubSystemType.BOS)
                        : ResManager.LoadKDString("所选监控消息处理失败", "002014030024337", SubSystemType.BOS)
                        );
                }
                msg = info.ToString();
            }
        }

        /// <summary>
        /// Messages already processed are collected and pre-recorded as successful operation
        /// results. The key array is built here, before CheckMessageProcessStatus trims sourceids,
        /// so it holds the key values of every passed message.
        /// </summary>
        private ProcessWarnMessageEventArgs GetMessageEventArgs(List<WarnInsideMessage> sourceids, ref List<WarnInsideMessage> isProcessList, ref IOperationResult result)
        {
            isProcessList = sourceids.Where(x => x.IsProcess).ToList();
            result = new OperationResult();
            if (result.OperateResult == null)
            {
                result.OperateResult = new OperateResultCollection();
            }
            foreach (var item in isProcessList)
            {
                result.OperateResult.Add(new OperateResult()
                {
                    SuccessStatus = true,
                    MessageType = Kingdee.BOS.Core.DynamicForm.MessageType.Normal,
                    PKValue = item.Id
                });
            }
            var args = new ProcessWarnMessageEventArgs(
                sourceids.Select(x => x.KeyValue).ToArray(),
                result);
            return args;
        }

        /// <summary>
        /// Splits the comma-separated ids, drops empty entries and doubles single quotes before
        /// joining them into the IN list. For example, "a,b" becomes FID in('a','b').
        /// </summary>
        public bool ProcessWarnMessage(string detailids, out string msg)
        {
            DynamicObjectCollection objs = Kingdee.BOS.App.Data.DBUtils.ExecuteDynamicObject(this.Context,
                string.Format("select * from T_BAS_WARNINSIDEMESSAGE where FID in('{0}')",
                string.Join("','", detailids.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Replace("'", "''")))), null, null, CommandType.Text);
            List<WarnInsideMessage> ids = GetSourceIds(objs);
            return ProcessWarnMessage(ids, out msg);
        }

        /// <summary>
        /// 监控消息处理
        /// </summary>
        /// <param name="sourceids">监控消息数据</param>
        /// <param name="msg">返回消息</param>
        public bool ProcessWarnMessage(List<WarnInsideMessage> sourceids, out string msg)
        {
            List<WarnInsideMessage> isProcessList = new List<WarnInsideMessage>();
            IOperationResult result = new OperationResult();
            var args = GetMessageEventArgs(sourceids, ref isProcessList, ref result);
            msg = string.Empty;
            if (!CheckProcessPermission(out msg))
            {
                return false;
            }
            if (!CheckMessageProcessStatus(sourceids, isProcessList, out msg))
            {
                return false;
            }
            //调用插件方法
            if (!DoPlugInPrecess(result, args, out msg))
            {
                return false;
            }
            //更新状态
            UpdateProcessStatus(sourceids, isProcessList, result, args, out msg);
            //显示结果
            ShowProcessStatusMessage(args, out msg);
            return true;
        }

        /// <summary>
        /// Maps inside message rows to WarnInsideMessage objects, treating FProcessStatus "1" as
        /// processed; no rows give null.
        /// </summary>
        private List<WarnInsideMessage> GetSourceIds(DynamicObjectCollection objs)
        {
            if (objs == null || objs.Count == 0)
            {
                return null;
            }
            List<WarnInsideMessage> idList = new List<WarnInsideMessage>();
            foreach (DynamicObject item in objs)
            {
                WarnInsideMessage source = new WarnInsideMessage();
                source.KeyValue = (string)item["FKeyValue"];
                source.Id = (string)item["FID"];
                source.IsProcess = (string)item["FProcessStatus"] == "1";
                source.Title = (string)item["FTitle"];
                source.Content = (string)item["FContent"];
                idList.Add(source);
            }
            return idList;
        }

        /// <summary>
        /// Creates the warning object's message plug-ins and gives each the context, the warning
        /// object info, the data-source info and the solution info, in that order, before wrapping
        /// them in a proxy.
        /// </summary>
        public WarnMessagePlugInProxy CreateWarnMessagePlugInProxy()
        {
            Form warnObjectForm = this.WarnObjectBusinessInfo.GetForm() as Form;
            List<AbstractWarnMessagePlugIn> plugins = this.CreateWarnMessagePlugIns(this.WarnObjectBusinessInfo);
            FormMetadata meta = this.WarnDataSourceMetadata;
            BusinessInfo warnObjBusinessInfo = meta.BusinessInfo;
            BusinessInfo solutionBusinessInfo = this.WarnSolutionBusinessInfo;
            foreach (AbstractWarnMessagePlugIn item in plugins)
            {
                item.SetContext(this.Context, this.WarnObjectBusinessInfo, warnObjBusinessInfo, solutionBusinessInfo, null);
            }
            return new WarnMessagePlugInProxy(plugins);
        }

        /// <summary>
        /// Keeps the enabled plug-ins in the form's declared order and skips any that fail to
        /// instantiate as null.
        /// </summary>
        public List<AbstractWarnMessagePlugIn> CreateWarnMessagePlugIns(BusinessInfo billBusinessInfo)
        {
            WarnForm form = billBusinessInfo.GetForm() as WarnForm;
            List<AbstractWarnMessagePlugIn> list = new List<AbstractWarnMessagePlugIn>();
            foreach (PlugIn pluginInfo in form.WarnMsgPlugins)
            {
                if (pluginInfo.IsEnabled)
                {
                    AbstractWarnMessagePlugIn plugin = this.CreateWarnPlugIns<AbstractWarnMessagePlugIn>(pluginInfo);
                    if (plugin != null)
                    {
                        list.Add(plugin);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Resolves the type by class name through TypesContainer and creates it with its
        /// parameterless constructor; a type that is not a T throws on the cast.
        /// </summary>
        private T CreateWarnPlugIns<T>(PlugIn plugin)
        {
            return (T)Activator.CreateInstance(TypesContainer.GetOrRegister(plugin.ClassName)); ;
        }
    }
}
