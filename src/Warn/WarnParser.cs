/*
 * Runs one scheduled business-monitoring (warn) rule from start to finish and records how it went.
 * The constructor loads the warn object, data source and solution metadata, builds a WarnHelper
 * and the service plug-ins from that metadata. ExcuteParse then goes through a fixed order: it
 * builds the message settings and variables, builds the condition and filter, loads the matching
 * data, builds message entities and sends them. Plug-ins are called between these steps and can
 * add filters, change messages or cancel. Each outcome, including a failure, ends as a status and
 * text written by WarnWriter. Group and sum items taken from the merge title are kept in two lists
 * and handed to the sender.
 */
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Contracts.Workflow;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.QueryElement;
using Kingdee.BOS.Core.Report;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Core.Warn;
using Kingdee.BOS.Core.Warn.Enums;
using Kingdee.BOS.Core.Warn.Message;
using Kingdee.BOS.Core.Warn.PlugIn;
using Kingdee.BOS.Core.Warn.PlugIn.Args;
using Kingdee.BOS.Log;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using Kingdee.BOS.WorkflowMember;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Kingdee.BOS.App.Core.Warn
{
    public class WarnParser : Kingdee.BOS.Core.Warn.Parser.IWarnParser, IWarnScheduleParser
    {
        /// <summary>
        /// Backing field for the lazily resolved variable service; it stays null until the
        /// iWarnVeriableService property is first read.
        /// </summary>
        private IWarnVeriableService _iWarnVeriableService;
        private WarnHelper WarnHelper;
        /// <summary>
        /// Set from the message setting's AuthSeparated flag in ExcuteParse; when true,
        /// ParseMessage builds message entities through MessageEntityConstruct instead of
        /// WarnHelper.
        /// </summary>
        private bool m_authorizationControl;

        /// <summary>
        /// Filled by ClearMergeTitle with the merge-title tokens that had a Group. or SUM. prefix,
        /// with the prefix removed. Nothing in this class clears these lists, so each parse run on
        /// the same instance appends to them.
        /// </summary>
        private List<string> m_groupByItems;
        private List<string> m_sumItems;

        /// <summary>
        /// 测试消息接收人
        /// </summary>
        private List<long> testUserids;


        public Context Context { get; private set; }

        public WarnSchedule WarnSchedule { get; private set; }

        public WarnServicePlugInProxy PlugInProxy { get; set; }
        public WarnMessagePlugInProxy MsgPlugInProxy { get; set; }

        public WarnEnums.ExecuteType ExecuteType { get; set; }

        private BusinessInfo WarnObjectBusinessInfo { get; set; }
        private BusinessInfo WarnDataSourceBusinessInfo { get; set; }
        private BusinessInfo WarnSolutionBusinessInfo { get; set; }

        /// <summary>
        /// Resolves the service once and reuses it; CreateWarnMessageVariablies uses it to turn the
        /// collected placeholders into message variables.
        /// </summary>
        private IWarnVeriableService iWarnVeriableService
        {
            get
            {
                if (_iWarnVeriableService == null)
                {
                    _iWarnVeriableService = ServiceHelper.GetService<IWarnVeriableService>();
                }
                return _iWarnVeriableService;
            }
        }

        /// <summary>
        /// All metadata loading and plug-in creation happens here, through RegisterPlugInProxy,
        /// before any parse method can run.
        /// </summary>
        public WarnParser(Context ctx, WarnSchedule warnSchedule)
        {
            Context = ctx;
            WarnSchedule = warnSchedule;
            RegisterPlugInProxy();

            //分组\总计统计项
            m_groupByItems = new List<string>();
            m_sumItems = new List<string>();
        }

        /// <summary>
        /// Loads the warn object first, because its WarnForm names the data source to load next.
        /// The fixed solution form BAS_WarnSolution is loaded as well. All three go into one
        /// WarnHelper, and each plug-in gets that same helper and context before the proxy wraps
        /// them.
        /// </summary>
        private void RegisterPlugInProxy()
        {
            FormMetadata objFormMetadata = GetFormMetadata(WarnSchedule.WarnObject);
            WarnObjectBusinessInfo = objFormMetadata == null ? null : objFormMetadata.BusinessInfo;
            var warnForm = WarnObjectBusinessInfo.GetForm() as WarnForm;//预警对象
            FormMetadata objDataSourceMetadata = GetFormMetadata(warnForm.DataSourceId);//数据源
            WarnDataSourceBusinessInfo = objDataSourceMetadata.BusinessInfo;
            WarnSolutionBusinessInfo = GetFormMetadata("BAS_WarnSolution").BusinessInfo;//预警方案
            WarnHelper = new WarnHelper(Context, WarnObjectBusinessInfo, objDataSourceMetadata, WarnSolutionBusinessInfo);

            List<AbstractWarnServicePlugIn> plugins = CreateWarnServicePlugIns(WarnObjectBusinessInfo);

            foreach (AbstractWarnServicePlugIn plugin in plugins)
            {
                plugin.SetContext(Context, WarnHelper);
            }
            this.PlugInProxy = new WarnServicePlugInProxy(plugins);

        }

        /// <summary>
        /// Loads the form metadata through the metadata service and casts it to FormMetadata; a
        /// result of any other type comes back as null.
        /// </summary>
        private FormMetadata GetFormMetadata(string formid)
        {
            var metaDataSevice = ServiceHelper.GetService<Kingdee.BOS.Contracts.IMetaDataService>();
            return metaDataSevice.Load(Context, formid, true) as FormMetadata;//装载数据源
        }

        /// <summary>
        /// 测试执行预警解析
        /// </summary>
        /// <param name="testUserids"></param>
        public void TestExcuteWarnParse(List<long> testUserids)
        {
            this.testUserids = testUserids;
            this.ExcuteWarnParse();
        }

        public void ExcuteWarnParse()
        {
            this.ExcuteParse();
        }

        /// <summary>
        /// Always returns a ResultInfo and never throws. Successful becomes true only when the
        /// whole try block completes. A KDException thrown on purpose with a status name, such as
        /// OutOff or Empty, goes through ExceptionProcessor to become a status and text. Any other
        /// exception counts as RuleError. The finally block always records the run.
        /// </summary>
        public ResultInfo ExcuteParse()
        {
            ResultInfo result = new ResultInfo();
            result.Successful = false;

            //添加打印执行时间
            WarnScheduleExecuteTimeSpan executeTimeSpan = new WarnScheduleExecuteTimeSpan();
            executeTimeSpan.Start();
            string executeMsg = null;
            WarnMessage warnMessage = null;
            WarnEnums.ExecuteStatus executeStatus = WarnEnums.ExecuteStatus.Correct;
            try
            {
                QueryInfo queryInfo = null;
                // The message is built before the condition because it sets the authorization flag
                // and the message variables, and the FSeq select fields in SetWarnCondition depend
                // on those variables.
                warnMessage = CreateWarnMessage();
                if (warnMessage.MessageSetting.WarnMessageSetDataObject["AuthSeparated"] != null)
                {
                    this.m_authorizationControl = (bool)warnMessage.MessageSetting.WarnMessageSetDataObject["AuthSeparated"];
                }
                WarnCondition warnCondition = CreateWarnCondition();
                // Report and document data sources use different argument types, so the value is
                // held as dynamic. SetWarnCondition fills its Para, and the data load below reads
                // that Para.
                dynamic we = this.WarnHelper.IsDataSourceReport ? (object)(new AfterRptWarnConditionParseArgs(warnCondition)) : new AfterInvoiceWarnConditionParseArgs(warnCondition);

                // Builds the filter and, for document sources, the QueryInfo that the data load
                // and ParseMessage need.
                SetWarnCondition(warnMessage, warnCondition, we, out queryInfo);

                ExcuteWarnParseEventArgs e = new ExcuteWarnParseEventArgs(this.WarnSchedule, warnCondition, warnMessage, null, null);

                if (this.WarnHelper.IsDataSourceReport)
                {
                    e.WarnMessage.WarnObjectSysReportData = this.WarnHelper.LoadReportData(WarnDataSourceBusinessInfo, we.Para);
                }
                else
                {
                    e.WarnMessage.WarnObjectDynamicObjects = this.WarnHelper.LoadDynamicObjectData(queryInfo, we.Para);
                }

                // Plug-ins see the loaded data before the message is checked, so they can still
                // change it.
                this.PlugInProxy.FireExcuteWarnParse(e);
                
                // Sending happens only when ParseMessage returns true, that is, when no
                // AfterParseWarnMessage plug-in cancelled. A cancelled run still counts as
                // successful.
                if (ParseMessage(warnMessage, queryInfo, we))
                {
                    SendMessage(warnMessage);
                }
                result.Successful = true;
            }
            catch (KDException kdEx)
            {
                ExceptionProcessor exceptionProcessor = new ExceptionProcessor();
                executeStatus = exceptionProcessor.ParseKDException(kdEx, warnMessage, out executeMsg);
                // A result count above the limit also stores an inside message through WarnWriter,
                // so the overflow is not silently dropped.
                if (executeStatus == WarnEnums.ExecuteStatus.OutOff)
                {
                    WarnWriter warnWriter = new WarnWriter(Context);
                    warnWriter.RecordInsideMessageWhenOutOff(this.WarnHelper, warnMessage, WarnSchedule);
                }
                Logger.Info("BAS",$"excuting warn parse is kd KDException.msg:{kdEx.Message},stack:{kdEx.StackTrace}");
            }
            catch (Exception ex)
            {
                //预警规则执行解析异常。            
                executeStatus = WarnEnums.ExecuteStatus.RuleError;
                // A null message becomes an empty string. Only a non-empty message gets the
                // separator added after the localized failure text.
                executeMsg = (ex.Message ?? "").ToString();
                executeMsg = string.Format(ResManager.LoadKDString("业务监控执行失败：{0}", "002002030024345", SubSystemType.BASE, new object[0]), StringUtils.IsEmpty(executeMsg) ? "" : ResManager.LoadKDString("：", "002002030013315", SubSystemType.BASE, new object[0]) + executeMsg);
                Logger.Error("BAS", "excuting warn parse is error.", ex);
            }
            finally
            {
                executeTimeSpan.Stop();
                // Long messages are cut to fit the record. For example, a 400-character message
                // keeps its first 295 characters plus "...", which gives 298.
                if (!ObjectUtils.IsNullOrEmpty(executeMsg) && executeMsg.Length > 300)
                {
                    executeMsg = executeMsg.Remove(295, executeMsg.Length - 295) + "...";
                }
                RecordParserResult(executeTimeSpan, executeMsg, warnMessage, executeStatus);
                result.Message = executeMsg;
            }
            return result;
        }

        /// <summary>
        /// For each variable flagged IsFSeq, adds the entity's sequence column, as
        /// "alias.SeqFieldKey" with string type, to the query's select fields. First() throws
        /// InvalidOperationException if the query has no entity table whose key matches the
        /// variable's entity.
        /// </summary>
        private void AddFSeqToQyryInofo(WarnMessage warnMessage, QueryInfo queryInfo)
        {
            List<WarnMessageVeriable> message_messageVariablies = warnMessage.MessageVariablies.Where(o => o.IsFSeq).ToList();
            foreach (WarnMessageVeriable variable in message_messageVariablies)
            {
                Entity ehtity = this.WarnHelper.WarnDataSourceMetadata.BusinessInfo.GetEntity(variable.EntityKey);
                SelectField seqSelectField = new SelectField();
                seqSelectField.FullFieldName = string.Format("{0}.{1}", ehtity.TableAlias, ehtity.SeqFieldKey);
                seqSelectField.FieldType = SqlStorageType.SqlString;
                seqSelectField.Key = ehtity.SeqFieldKey;
                seqSelectField.FieldName = ehtity.SeqFieldKey;
                seqSelectField.PropertyType = typeof(string);
                seqSelectField.EntityTable = queryInfo.EntityTables.Where(o => o.Key == ehtity.Key).ToList().First();
                queryInfo.AddSelectedField(seqSelectField);
            }
        }

        /// <summary>
        /// Report sources build RptParams and leave queryInfo null. Document sources build a
        /// QueryInfo, a filter string and a SqlBuilderParameter. In both branches the plug-in
        /// filter returned in we.Filter is joined to the condition filter with AND.
        /// </summary>
        private void SetWarnCondition(WarnMessage warnMessage, WarnCondition warnCondition, object we, out QueryInfo queryInfo)
        {
            queryInfo = null;
            if (this.WarnHelper.IsDataSourceReport)
            {
                RptParams reportParams = this.WarnHelper.CreateReportFilterParam(WarnDataSourceBusinessInfo, warnCondition.FilterString);

                dynamic dyWe = we;
                dyWe.Para = reportParams;

                this.PlugInProxy.FireAfterWarnConditionParse(dyWe);
                // For reports, the combined filter is also written back into the report parameters
                // so that the data load uses it.
                if (!string.IsNullOrEmpty((string)dyWe.Filter))
                {
                    warnCondition.FilterString = StringUtils.JoinFilterString(warnCondition.FilterString, (string)dyWe.Filter, "AND");
                    reportParams.FilterParameter.FilterString = warnCondition.FilterString;
                }
            }
            else
            {
                queryInfo = new QueryInfo(WarnDataSourceBusinessInfo);
                AddFSeqToQyryInofo(warnMessage, queryInfo);
                AnalyzeCommonFilter assTemp = new AnalyzeCommonFilter();
                string data_formId = this.WarnHelper.WarnDataSourceMetadata.BusinessInfo.GetForm().Id;
                string strFilterString = assTemp.GetFilterString(Context, WarnHelper, data_formId, warnCondition, queryInfo);
                warnCondition.FilterString = strFilterString;

                SqlBuilderParameter sqlBuilderParameter = this.WarnHelper.CreateFilterParam(warnMessage.MessageVariablies.Where(x => x.IsBelongToWarnDataSource), warnCondition.FilterString, queryInfo);

                dynamic dyWe = we;
                dyWe.Para = sqlBuilderParameter;

                this.PlugInProxy.FireAfterWarnConditionParse(dyWe);
                if (!string.IsNullOrEmpty((string)dyWe.Filter))
                {
                    // Before joining, placeholders in the plug-in filter are turned into real
                    // column names, and their tables are added to the query.
                    dyWe.Filter = FormartFilterString((string)dyWe.Filter, queryInfo, dyWe.Para);
                    sqlBuilderParameter.FilterClauseWihtKey = warnCondition.FilterString = StringUtils.JoinFilterString(warnCondition.FilterString, (string)dyWe.Filter, "AND");
                }
            }

        }

        /// <summary>
        /// Finds brace tokens of the form {entity.field} in the filter. A token that matches a
        /// selected field, compared case-insensitively on the entity table key and field name, is
        /// replaced by that field's FullFieldName, and its table is added to SelectEntityTables if
        /// it is not there yet. For example, {t1.fqty} matches a field whose table key is T1 and
        /// field name FQTY. Tokens with no match stay as written.
        /// </summary>
        private string FormartFilterString(string strFilterString, QueryInfo queryInfo, SqlBuilderParameter sqlBuilderParameter)
        {
            List<string> filterFieldLs = new List<string>();

            Match m = Regex.Match(strFilterString.Trim(), @"{\w+.\w+}");
            if (m.Success)
            {
                while (m.Success)
                {
                    filterFieldLs.Add(m.Value);
                    m = m.NextMatch();
                }
            }

            if (filterFieldLs.Count > 0)
            {
                foreach (var filterFieldName in filterFieldLs)
                {
                    //获取扩展属性相关表全路径字段名
                    List<SelectField> selectfields =
                        queryInfo.SelectFields.Where(o =>
                        {
                            // Fields without an entity table cannot build a comparable token, so
                            // they are skipped.
                            if (o.EntityTable == null) return false;
                            string strCompare = string.Format("{0}{1}.{2}{3}", "{", o.EntityTable.Key.ToUpperInvariant(), o.FieldName.ToUpperInvariant(), "}");
                            return strCompare == filterFieldName.ToUpperInvariant();
                        }).ToList();
                    if (selectfields.Count > 0 && selectfields.First() != null)
                    {
                        // string.Replace changes every occurrence of the token, so a placeholder
                        // that appears twice is resolved only once here.
                        strFilterString = strFilterString.Replace(filterFieldName, selectfields.First().FullFieldName);

                        //判断要筛选的表是否添加到查询实体中,不存在则添加
                        List<EntityTable> entityTables = sqlBuilderParameter.SelectEntityTables.Where(o => o.Key == selectfields.First().EntityTable.Key).ToList();
                        if (entityTables.Count == 0)
                        {
                            sqlBuilderParameter.SelectEntityTables.Add(selectfields.First().EntityTable);
                        }
                    }
                }
            }
            return strFilterString;
        }

        /// <summary>
        /// Checks in this order: a result count over ResultMaxNum gives OutOff, empty data gives
        /// Empty, and after plug-ins run an empty entity list gives MessageEmpty. Each check throws
        /// a KDException whose message is the status name, for ExcuteParse to map.
        /// </summary>
        private bool ParseMessage(WarnMessage warnMessage, QueryInfo queryInfo, object we)
        {
            if (warnMessage.MessageSetting.SendMessageRule.ResultMaxNum < warnMessage.WarnResulCount)
            {
                throw new KDException(WarnEnums.ExecuteStatus.OutOff.ToString(), "");
            }
            if (warnMessage.IsWarnDataEmpty)
            {
                throw new KDException(WarnEnums.ExecuteStatus.Empty.ToString(), "");
            }

            var eventArg = new AfterParseWarnMessageEventArgs(this.WarnSchedule, warnMessage, null);
            if (!m_authorizationControl)
            {
                //1：生成消息实体,
                eventArg.WarnMessage.MessageEntityList = this.WarnHelper.CreateMessageEntityList(eventArg);
            }
            else
            {
                // MessageEntityConstruct is called through dynamic, with the data source info, the
                // query and the condition arguments, so that entities can be built with the
                // permission-aware data.
                var messageEntityConstruct = new MessageEntityConstruct(WarnHelper);
                var objMessage = eventArg.WarnMessage;
                dynamic dyMessageEntityConstruct = messageEntityConstruct;
                objMessage.MessageEntityList = dyMessageEntityConstruct.CreateMessageEntityList(eventArg, WarnDataSourceBusinessInfo, queryInfo, we);
            }
            //触发一次事件，以便供插件进行调整
            this.PlugInProxy.FireAfterParseWarnMessage(eventArg);
            // The list is counted through Cast<Object>() to cover any non-generic collection type;
            // null and zero entries are treated the same.
            bool notExists = warnMessage.MessageEntityList == null || warnMessage.MessageEntityList.Cast<Object>().Count() == 0;
            if (notExists)
            {
                //根据消息实体内容，来判断。如果不满足条件也给空值
                throw new KDException(WarnEnums.ExecuteStatus.MessageEmpty.ToString(), "");
            }
            return !eventArg.Cancel;
        }

        /// <summary>
        /// A BeforeSendWarnMessage plug-in can cancel; otherwise the message goes out together with
        /// the group and sum items collected from the merge title.
        /// </summary>
        private void SendMessage(WarnMessage warnMessage)
        {

            var sendEvent = new BeforeSendWarnMessageEventArgs(WarnSchedule, warnMessage, null, null);
            this.PlugInProxy.FireBeforeSendWarnMessage(sendEvent);
            if (!sendEvent.Cancel)
            {
                WarnWriter warnWriter = new WarnWriter(Context);
                warnWriter.SendInsideMessage(warnMessage, WarnSchedule, WarnHelper, m_groupByItems, m_sumItems);
            }
        }

        /// <summary>
        /// The result is recorded and then backed up. Any exception from either step is swallowed,
        /// so an error here cannot escape the finally block in ExcuteParse or replace its result.
        /// </summary>
        private void RecordParserResult(WarnScheduleExecuteTimeSpan timeSpan, string executeMsg, WarnMessage warnMessage, WarnEnums.ExecuteStatus exeCute)
        {
            WarnWriter warnWriter = new WarnWriter(Context);
            try
            {
                warnWriter.RecordExecuteResult(WarnSchedule, warnMessage, timeSpan, exeCute, executeMsg, ExecuteType);
                warnWriter.BackupExecuteResult(Context);
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Uses the warn form's own condition form, or BAS_WarnCondition when none is set. Table
        /// and key come from the first entity and the primary key of that form. Without a condition
        /// id, the condition is returned bare with Id set to an empty string. Otherwise the
        /// permission service fills in the saved rule, and the as-cast leaves null if it returns
        /// another type.
        /// </summary>
        private WarnCondition CreateWarnCondition()
        {
            WarnForm warnForm = (WarnForm)this.WarnObjectBusinessInfo.GetForm();
            string dataRuleFormId = warnForm.ConditionForm;
            if (StringUtils.IsEmpty(dataRuleFormId))
            {
                dataRuleFormId = "BAS_WarnCondition";
            }

            FormMetadata dataRule = GetFormMetadata(dataRuleFormId);

            WarnCondition result = new WarnCondition
            {
                Id = WarnSchedule.WCPKId ?? "",
                DataRuleFormId = dataRuleFormId,
                DataRuleTable = dataRule.BusinessInfo.GetEntity(0).TableName,
                PrimaryKey = dataRule.BusinessInfo.GetForm().PkFieldName
            };
            if (StringUtils.IsEmpty(WarnSchedule.WCPKId))
            {
                return result;
            }
            var service = ServiceHelper.GetService<IPermissionService>();
            result = service.GetDataRule(this.Context, result) as WarnCondition;

            return result;
        }


        /// <summary>
        /// 构建消息
        /// </summary>
        private WarnMessage CreateWarnMessage()
        {
            // With no message id, an empty message with no setting is returned as is.
            WarnMessage warnMessage = new WarnMessage();
            if (StringUtils.IsEmpty(WarnSchedule.WARNMSGID))
            {
                return warnMessage;
            }
            WarnService WarnService = new WarnService();

            WarnMessageSetting setMessage = WarnService.GetWarnMessageSetting(this.Context, WarnSchedule.WARNMSGID);
            warnMessage.MessageSetting = setMessage;

            if (setMessage == null)
            {
                throw new KDException(WarnEnums.ExecuteStatus.HasNotMessage.ToString(), "");
            }

            string strText = string.Empty;
            // With no receivers configured, test ids, when present, become user receivers. Without
            // test ids, the missing receivers are only noted and checked further below.
            if (setMessage.Receivers == null || setMessage.Receivers.Receivers == null || setMessage.Receivers.Receivers.Count == 0)
            {
                if (testUserids == null)
                {
                    // Each missing part adds its own text after the earlier text, through {0}. All
                    // three checks run before the throw, so one exception lists every missing
                    // part.
                    strText = string.Format(ResManager.LoadKDString("{0}缺失接收人设置;", "002002030021241", SubSystemType.BASE, new object[0]), strText);
                }
                else
                {
                    WarnMessageMembers receivers = new WarnMessageMembers();
                    receivers.Receivers = new List<IMember>();
                    foreach (var uid in testUserids)
                    {
                        receivers.Receivers.Add(new UserMember() { Id = uid.ToString() });
                    }
                    setMessage.Receivers = receivers;
                }
            }
            if (StringUtils.IsEmpty(setMessage.TitleSetting))
            {
                strText = string.Format(ResManager.LoadKDString("{0}缺失主题设置;", "002002030013342", SubSystemType.BASE, new object[0]), strText);
            }
            if (StringUtils.IsEmpty(setMessage.ContentSetting))
            {
                strText = string.Format(ResManager.LoadKDString("{0}缺失正文设置。", "002002030013345", SubSystemType.BASE, new object[0]), strText);
            }

            if (!StringUtils.IsEmpty(strText))
            {
                throw new KDException(WarnEnums.ExecuteStatus.HasNotMessage.ToString(), strText);
            }

            // Removes the Group. and SUM. prefixes from the merge title and saves the cleaned
            // title, before variables are gathered from it.
            string strMergeMessageTitle = ClearMergeTitle(warnMessage.MessageSetting.SendMessageRule.MergeTitleSetting);
            warnMessage.MessageSetting.SendMessageRule.MergeTitleSetting = strMergeMessageTitle;

            this.CreateWarnMessageVariablies(warnMessage);

            return warnMessage;
        }

        /// <summary>
        /// For example, the title "{Group.A.B} x {SUM.C.D}" becomes "{A.B} x {C.D}", m_groupByItems
        /// gets "{A.B}" and m_sumItems gets "{C.D}". The braces stay on the stored items.
        /// </summary>
        private string ClearMergeTitle(string strMergeTitle)
        {
            //设置合并主题统计项
            string s = strMergeTitle;

            var groupItems = DistilCalculatedItems(s, @"\{Group\.\w+\.\w+\}");
            var sumItems = DistilCalculatedItems(s, @"\{SUM\.\w+\.\w+\}");

            s = ReplaceString(s, groupItems, "Group.");
            s = ReplaceString(s, sumItems, "SUM.");

            AddCalculateItems(groupItems, sumItems);

            return s;
        }

        private void AddCalculateItems(List<string> liGroupItems, List<string> liSumItems)
        {
            foreach (var groupItem in liGroupItems)
            {
                m_groupByItems.Add(groupItem.Replace("Group.", ""));
            }
            foreach (var sumItem in liSumItems)
            {
                m_sumItems.Add(sumItem.Replace("SUM.", ""));
            }
        }

        /// <summary>
        /// Replaces each matched token with itself minus the prefix text. Every occurrence in the
        /// target is replaced.
        /// </summary>
        private string ReplaceString(string strGoal, List<string> liMatch, string strReplaceString)
        {
            var sResult = strGoal;
            foreach (var m in liMatch)
            {
                sResult = sResult.Replace(m, m.Replace(strReplaceString, ""));
            }
            return sResult;
        }


        /// <summary>
        /// Collects every regex match of the rule, in order of appearance, keeping duplicates.
        /// Returns an empty list when nothing matches.
        /// </summary>
        private List<string> DistilCalculatedItems(string strMergeMessageTitle, string strMatchRule)
        {
            List<string> liSumItems = new List<string>();
            Match m = Regex.Match(strMergeMessageTitle, strMatchRule);
            if (m.Success)
            {
                while (m.Success)
                {
                    liSumItems.Add(m.Value);
                    m = m.NextMatch();
                }
            }
            return liSumItems;
        }

        /// <summary>
        /// 解析消息变量
        /// </summary>
        /// <param name="warnMessage"></param>
        private void CreateWarnMessageVariablies(WarnMessage warnMessage)
        {
            // Placeholders are gathered from the merge title, title, content and variable-type
            // receivers first, and then from the key fields after plug-ins run.
            List<WarnMessageVeriable> containsVeriables = new List<WarnMessageVeriable>();
            SetContainsVeriables(containsVeriables, warnMessage.MessageSetting.SendMessageRule.MergeTitleSetting);
            SetContainsVeriables(containsVeriables, warnMessage.MessageSetting.TitleSetting);
            SetContainsVeriables(containsVeriables, warnMessage.MessageSetting.ContentSetting);

            foreach (var receiver in warnMessage.MessageSetting.Receivers.Receivers)
            {
                // Receivers whose string form names a variable or report-line member carry a field
                // reference in their Id, so it is wrapped in braces and parsed like a placeholder.
                if (receiver.ToString().ToLowerInvariant().Contains("variablemember") || receiver.ToString().ToLowerInvariant().Contains("reportlinememeber"))
                {
                    SetContainsVeriables(containsVeriables, "{" + receiver.Id + "}");
                }
            }

            // The mobile title and content start as the desktop settings; the mobile setup call
            // and the plug-ins may change them.
            warnMessage.MobileContent = warnMessage.MessageSetting.ContentSetting;
            warnMessage.MobileTitle = warnMessage.MessageSetting.TitleSetting;

            BeforeParseWarnMessageEventArgs warnEvent = new BeforeParseWarnMessageEventArgs(this.WarnSchedule, warnMessage, this.WarnHelper.WarnDataKeyValueFieldNames, null, null);
            this.WarnHelper.SetBeforeParseWarnMessageForMobile(this.Context, warnEvent);
            this.PlugInProxy.FireBeforeParseWarnMessage(warnEvent);
            // A cancel here throws a KDException whose message is the PluginCancelParseWarnMessage
            // status name, and the whole run stops before any condition or data work.
            if (warnEvent.Cancel)
            {
                throw new KDException(WarnEnums.ExecuteStatus.PluginCancelParseWarnMessage.ToString(), ResManager.LoadKDString("插件取消解析消息", "002002030021242", SubSystemType.BASE, new object[0]));
            }

            // Key fields are resolved into {entity.field} placeholders only for document sources.
            // A key field that cannot be resolved fails the run with that field's name in the
            // message.
            if (!this.WarnHelper.IsDataSourceReport)
            {
                foreach (var keyfield in warnEvent.KeyValueFieldNames)
                {
                    string field = GetKeyValueFieldInputFiledCode(keyfield);
                    if (StringUtils.IsEmpty(field)) throw new KDException(WarnEnums.ExecuteStatus.PluginCancelParseWarnMessage.ToString(), string.Format(ResManager.LoadKDString("传入的关键字段{0}不存在", "002002030021243", SubSystemType.BASE, new object[0]), keyfield));
                    SetContainsVeriables(containsVeriables, field);
                }
            }


            warnMessage.MessageVariablies = iWarnVeriableService.GetVeriables(this.Context, WarnSolutionBusinessInfo, WarnDataSourceBusinessInfo, containsVeriables);
            warnMessage.WarnSolutionVariableValues = new Dictionary<string, string>();
        }

        /// <summary>
        /// Resolves a bare key-field name into a placeholder, trying in this order: a name that
        /// already has a dot is wrapped as given, FID uses the first entity's key in upper case, an
        /// entry primary-key name uses that entry's key, and a field key uses the field's entity
        /// key. Returns empty when none of these apply. For example, "fid" becomes "{KEY.fid}",
        /// where KEY is the first entity's key in upper case.
        /// </summary>
        private string GetKeyValueFieldInputFiledCode(string filed)
        {
            if (filed.Contains(".")) return "{" + filed + "}";

            if (filed.ToUpperInvariant() == "FID") return "{" + string.Format("{0}.{1}", WarnDataSourceBusinessInfo.GetEntity(0).Key.ToUpperInvariant(), filed) + "}";

            //查找表头
            Entity entityHead = WarnDataSourceBusinessInfo.Entrys.FirstOrDefault(x => x.EntryPkFieldName.ToUpperInvariant() == filed.ToUpperInvariant());
            if (entityHead != null) return "{" + string.Format("{0}.{1}", entityHead.Key, filed) + "}";

            Field field_new = WarnDataSourceBusinessInfo.GetFieldList().FirstOrDefault(x => x.Key.ToUpperInvariant() == filed.ToUpperInvariant());
            if (field_new != null) return "{" + string.Format("{0}.{1}", field_new.EntityKey, field_new.Key) + "}";

            return string.Empty;
        }

        /// <summary>
        /// Splits each brace token on braces and dots. {WarnResult.Count} is skipped. Two parts add
        /// an entity and field variable unless the same pair is already there, compared
        /// case-insensitively. One part, which happens for tokens without a dot such as {abc}, adds
        /// a key variable. Its duplicate check applies only to report sources; for other sources
        /// that predicate is always false, so the variable is added on every occurrence.
        /// </summary>
        private void SetContainsVeriables(List<WarnMessageVeriable> containsVeriables, string input)
        {
            Match match = Regex.Match(input, @"{\w+.\w+}");
            if (match.Success)
            {
                while (match.Success)
                {
                    string strMatchValue = match.Value;
                    if (strMatchValue != "{WarnResult.Count}")
                    {
                        string[] arr = match.Value.Split(new char[] { '{', '}', '.' }, StringSplitOptions.RemoveEmptyEntries);

                        if (arr.Length == 2 && ((containsVeriables.Where(x => x.EntityKey != null && x.EntityKey.ToUpperInvariant() == arr[0].ToUpperInvariant() && x.FiledName.ToUpperInvariant() == arr[1].ToUpperInvariant()).ToList()).Count == 0))
                        {
                            WarnMessageVeriable variable = new WarnMessageVeriable { EntityKey = arr[0], FiledName = arr[1] };
                            containsVeriables.Add(variable);
                        }
                        else if (arr.Length == 1 && ((containsVeriables.Where(x => this.WarnHelper.IsDataSourceReport && x.FiledName.ToUpperInvariant() == arr[0].ToUpperInvariant()).ToList()).Count == 0))
                        {
                            WarnMessageVeriable variable = new WarnMessageVeriable { Key = arr[0], FiledName = arr[0] };
                            containsVeriables.Add(variable);
                        }
                    }
                    match = match.NextMatch();
                }
            }
        }

        /// <summary>
        /// Creates the plug-ins listed in the warn form's WarnAppPlugins; the form must be a
        /// WarnForm.
        /// </summary>
        public List<AbstractWarnServicePlugIn> CreateWarnServicePlugIns(BusinessInfo billBusinessInfo)
        {
            var bishopForm = billBusinessInfo.GetForm() as WarnForm;
            return WarnPlugInHelper.CreateWarnPlugIns<AbstractWarnServicePlugIn>(bishopForm.WarnAppPlugins);
        }


        /// <summary>
        /// Has the same effect as the first step of TestExcuteWarnParse, without starting a run.
        /// </summary>
        public void SetMessageSendUserIds(List<long> userids)
        {
            this.testUserids = userids;
        }

        public void SetWarnExecuteType(WarnEnums.ExecuteType executeType)
        {
            this.ExecuteType = executeType;
        }


        /// <summary>
        /// Runs ExcuteParse for the schedule given to the constructor and copies its success flag
        /// and message into the scheduler's result type.
        /// </summary>
        public WarnParseRunResult ParseExecute(WarnSchedule warnSchedule)
        {
            var result = this.ExcuteParse();
            var returnResult = new WarnParseRunResult()
            {
                IsSuccessful = result.Successful,
                Message = result.Message
            };
            return returnResult;
        }
    }
}
