/*
 * Computes the write-back that a target bill's added, edited and deleted link rows push into their
 * source bills. DoWriteBack loads the write-back rules and compiles each one into a cached
 * RuleMapping holding the expressions, verify parameters and decimal-scale lookups. When needed,
 * it also builds route trees from stored flow instances. It then creates and fills write-back
 * rows, merges them with history into one list and groups them by rule. It runs one
 * WriteBackEngine per rule, sharing a single engine context. Rule, mapping, flow-line and
 * reversed-tree caches live in instance dictionaries. The reversed-tree search walks upstream from
 * a row and spreads amounts over parent nodes until it reaches the rule's source table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.BusinessEntity.BusinessFlow;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Util;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.DependencyRules.RowModel;
using Kingdee.BOS.Core.Metadata.Util;
using Kingdee.BOS.Core.BusinessFlow.PlugIn.Args;
using Kingdee.BOS.Core.DependencyRules;
using Kingdee.BOS.Core.BusinessFlow.PlugIn;
using Kingdee.BOS.Core.Metadata.BusinessService;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.App.Core.BusinessFlow.OperationController;
using Kingdee.BOS.Core.BusinessFlow.DistributeLogic;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Core.Util;
using Kingdee.BOS.Scripting;
using Kingdee.BOS.Core.Metadata.EntityElement;
using static Kingdee.BOS.Core.Metadata.FieldElement.LotField;
using Kingdee.BOS.App.Core.PlugInProxy;
using Kingdee.BOS.Log;
using Kingdee.BOS.Core.BusinessFlow;
using Kingdee.BOS.Core.Metadata.Expression.FuncDefine;
using Kingdee.BOS.Core.NetworkCtrl;
using Kingdee.BOS.App.Core.NetworkCtrl;

namespace Kingdee.BOS.App.Core.BusinessFlow
{
    internal partial class BusinessFlowWriteBack : BusinessFlowTracker<Id>
    {

        #region 私有变量
        /// <summary>
        /// Every loaded rule, keyed by rule Id, including rules that are not IsNormal. Row
        /// creation, row counting, grouping and per-rule execution all look rules up here. A rule
        /// Id that reaches DoWriteBackEachRule without an entry makes it throw.
        /// </summary>
        Dictionary<string, WriteBackRuleElement> _dctWriteBackRules = new Dictionary<string, WriteBackRuleElement>();
        /// <summary>
        /// Holds only IsNormal rules flagged AutoFitAllFlows. It is rebuilt from scratch on every
        /// LoadRefrenceWriteBackRules call and applied to rows whose flow line was found.
        /// </summary>
        Dictionary<string, WriteBackRuleElement> _dctAutoFitAllRules = new Dictionary<string, WriteBackRuleElement>();
        /// <summary>
        /// Holds only IsNormal rules flagged AutoFitFreeFlow. They are applied to rows for which no
        /// flow line could be found.
        /// </summary>
        Dictionary<string, WriteBackRuleElement> _dctAutoFitFreeRules = new Dictionary<string, WriteBackRuleElement>();
        /// <summary>
        /// Compiled mapping per rule Id. BuildRuleMapping returns an existing entry unchanged, so
        /// each rule is compiled at most once per instance. IsNeedCrossLevel reads this map, so it
        /// must be filled before BuildRouteTree runs.
        /// </summary>
        Dictionary<string, RuleMapping> _dctRuleMapping = new Dictionary<string, RuleMapping>();
        /// <summary>
        /// 路由树反转缓存，在不同的路由节点中反写的逻辑会相同，使用缓存提高速度
        /// </summary>
        Dictionary<string, RouteTreeNodeReverse> _dctReverseTree = new Dictionary<string, RouteTreeNodeReverse>();
        /// <summary>
        /// Static, so one function library is shared by every instance of this class. It is loaded
        /// with the Context of the first caller of GetFunctionLib and reused afterwards.
        /// </summary>
        private static FunctionManage _functionLib;
        /// <summary>
        /// Collects rule, row and history details throughout a run. DoWriteBack flushes them
        /// through FinishLog only after every rule has run without an exception.
        /// </summary>
        private WriteBackLogHelper _logHelper = new WriteBackLogHelper();
        /// <summary>
        /// Flow-line cache keyed "FId,LId". A miss is stored as null, and TryGetValue still reports
        /// a hit for a null value, so later rows with the same key skip the flow search.
        /// </summary>
        Dictionary<string, LineElement> _dctFlowLines = new Dictionary<string, LineElement>();
        #endregion

        /// <summary>
        /// Holds no state of its own beyond the field initialisers; the database service goes to
        /// the base tracker.
        /// </summary>
        public BusinessFlowWriteBack(IBusinessFlowTrackerDbService<Id> dbService)
            : base(dbService)
        {

        }

        /// <summary>
        /// 执行反写
        /// </summary>
        /// <param name="sheets"></param>
        /// <param name="aed"></param>
        internal override void DoWriteBack(Sheets<Id> sheets, AED<Row<Id>> aed)
        {
            // The order of steps matters. Rules and mappings are loaded before BuildRouteTree
            // because IsNeedCrossLevel reads _dctRuleMapping. Rows are created before they are
            // filled. History merging produces the CanWriteBack flags and per-source write counts
            // that SplitByRule and the engines consume.
            InitWBLog(sheets);//初始化日志对象
            // One model is shared by the rule mappings, which bind condition parameters to it, and
            // by row filling, which switches its DataObject to each row's bill header. It is
            // disposed when the method ends.
            using (DynamicFormModelProxy model = DynamicFormModelHelper.CreateModelProxy(Context, TargetBusinessInfo, null))
            {
                List<string> lstMasterIds = this.GetAllMasterIds(aed);
                // Physical table numbers that earlier flow records already wrote to. The list is
                // filled only when ExistHisBfInstance is set; otherwise it is empty.
                List<string> lstBFTbNumber = GetBFTbNumber(Context, lstMasterIds);
                this.LoadRefrenceWriteBackRules(aed, model, lstBFTbNumber);
                // Yields an empty dictionary unless a reserve service is active or cross-level
                // lookup is required. In that case the trees are keyed by master instance Id.
                Dictionary<string, RouteTreeNode> firstNodes = this.BuildRouteTree(aed, lstMasterIds);
                this.CreateSheetWriteBackRows(model, aed);
                this.FillSheetWriteBackRows(model, aed, firstNodes);
                Dictionary<string, SourceRowWriteTimes> sourceRowWriteTimes = null;
                // The merged list holds deleted rows first, then edited rows, then added rows.
                // sourceRowWriteTimes counts, per source row CId, the rule groups that can write
                // back to it.
                List<WRule<Id>> writeBackRows = this.MergeWriteBackRowWithHistroy(aed, out sourceRowWriteTimes);
                // Besides grouping the rows by rule Id, this stamps each row's WriteTimes from
                // sourceRowWriteTimes.
                Dictionary<string, List<WRule<Id>>> dctRuleWriteBackRows = this.SplitByRule(writeBackRows, sourceRowWriteTimes);
                // Only copies inputs onto ReserveContext. It runs after the route trees exist so
                // that they can be handed over.
                this.CallReserve(sheets, aed, firstNodes);
                WriteBackEngineContext engineContext = new WriteBackEngineContext();
                engineContext.Context = base.Context;
                engineContext.FunctionLib = GetFunctionLib(Context);
                engineContext.TargetBusinessInfo = TargetBusinessInfo;
                engineContext.TargetLinkEntity = LinkEntity;
                engineContext.CurrWriteBackOpType = CurrWriteBackOpType;
                engineContext.ServicePlugInProxy = EventsProxy;
                engineContext.SourceRowWriteTimes = sourceRowWriteTimes;
                // A single engineContext object is passed to every rule's engine. Excess warnings
                // and written CIds therefore accumulate across all rules, while Rule,
                // SourceBusinessInfo and WriteBackRows are overwritten for each rule.
                engineContext.ExcessWarnMessages = new List<string>();
                engineContext.WritedCIds = new HashSet<string>();
                engineContext.WBLogHelper = _logHelper;//记录日志
                
                // When the caller already supplied a result list, engine results are appended to
                // it and IsReleaseAfterOperation is left as it is. Otherwise a fresh list is made
                // and the flag is cleared.
                if (this.NetWorkCtrlResults == null)
                {
                    this.NetWorkCtrlResults = new List<NetworkCtrlResult>();
                    this.IsReleaseAfterOperation = false;
                }
                try
                {
                    // Runs one engine per rule group. An exception from any rule stops the loop,
                    // but the finally block still commits the network-control results gathered up
                    // to that point.
                    foreach (KeyValuePair<string, List<WRule<Id>>> rule in dctRuleWriteBackRows)
                    {
                        DoWriteBackEachRule(rule, engineContext);
                    }

                    //超额超额校验
                    if (engineContext.ExcessWarnMessages.Count > 0)
                    {
                        StringBuilder strError = new StringBuilder();
                        // At most 20 messages go into the exception text. With 25 warnings, count
                        // is 20 and the last five are not shown.
                        int count = engineContext.ExcessWarnMessages.Count < 20 ? engineContext.ExcessWarnMessages.Count : 20;
                        for (int i = 0; i < count; i++)
                        {
                            strError.Append(engineContext.ExcessWarnMessages[i]).AppendLine();
                        }
                        string title = ResManager.LoadKDString("超额检查不通过", "002002030007687", SubSystemType.BASE);
                        throw new KDExceptionValidate("0xFFF0", title, strError.ToString());
                    }
                }
                catch
                {
                    throw;
                }
                finally
                {
                    // Runs on success and on failure alike. DoCommitNetworkCtrl also resets
                    // NetWorkCtrlResults to null, so the list is not committed twice.
                    DoCommitNetworkCtrl();
                }
                //反写完成
                this.EventsProxy.FireFinishWriteBack(new FinishWriteBackEventArgs());
                //输出日志
                this._logHelper.FinishLog(Context);
            }
        }

        /// <summary>
        /// 反写之前需要调用的操作
        /// </summary>
        /// <returns></returns>
        private void CallReserve(Sheets<Id> sheets, AED<Row<Id>> aed, Dictionary<string, RouteTreeNode> routeTrees)
        {
            // Stores the current run's context, target, operation type, sheets, rows and route
            // trees on ReserveContext. Nothing is executed here, so reserve logic reading
            // ReserveContext depends on this call having happened first.
            this.ReserveContext.Context = Context;
            this.ReserveContext.TargetBusinessInfo = TargetBusinessInfo;
            this.ReserveContext.CurrWriteBackOpType = CurrWriteBackOpType;
            this.ReserveContext.Sheets = sheets;
            this.ReserveContext.AEDRows = aed;
            this.ReserveContext.RouteTrees = routeTrees;
        }

        protected FunctionManage GetFunctionLib(Context ctx)
        {
            // Lazily loaded on the first call; every later call returns the static instance
            // whatever ctx is passed.
            if (_functionLib == null)
            {
                FunctionService service = new FunctionService();
                _functionLib = service.GetFunctionLib(ctx);
            }
            return _functionLib;
        }

        /// <summary>
        /// 加载反查目标单的反写规则
        /// </summary>
        /// <param name="aed"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        private List<WriteBackRuleElement> LoadRefrenceWriteBackRules(AED<Row<Id>> aed, IDynamicFormModel model, List<string> lstBFTbNumber)
        {
            // When WriteBackRules is already populated, the metadata read and the RuleGroup
            // defaulting are skipped. The loop below still runs, rebuilding the auto-fit maps and
            // re-adding cached mappings.
            List<WriteBackRuleElement> lstWriteBackRule = this.WriteBackRules;
            if (lstWriteBackRule == null)
            {
                #region 获取引用当前目标单的所有反写规则
                // Rule ids that appear on edited history rows and deleted rows. They are passed to
                // the reader so those rules are loaded alongside the active ones.
                List<string> lstNoForbiddenRuleIds = this.GetHisWBRuleIds(aed);
                //当存在历史设计过程，从而获取历史表，并查看历史表关联的源单
                List<string> lstHisFormId = this.GetLinkSFormId(aed, lstBFTbNumber);
                BusinessFlowMetadataReader metaReader = new BusinessFlowMetadataReader(Context);
                lstWriteBackRule = metaReader.GetWBRules(this.TargetBusinessInfo.GetForm().Id, lstNoForbiddenRuleIds, lstHisFormId);
                this.WriteBackRules = lstWriteBackRule;
                #endregion

                #region 先赋默认值, 如果反写规则中的`RuleGroup`属性为空，用源单的ID&字段标识标识组
                foreach (var item in lstWriteBackRule)
                {
                    if (string.IsNullOrWhiteSpace(item.RuleGroup))
                    {
                        // Rules that leave RuleGroup blank get a group made of the source form id
                        // and commit field key. A form "S" with key "K" gives "S_K", so rules
                        // sharing both values fall into one group.
                        item.RuleGroup = string.Format("{0}_{1}", item.SourceFormId, item.SourceCommitFieldKey);
                    }
                } 
                #endregion
            }

            // Both auto-fit maps are recreated on every call, while _dctWriteBackRules keeps
            // entries from earlier calls.
            _dctAutoFitAllRules = new Dictionary<string, WriteBackRuleElement>();
            _dctAutoFitFreeRules = new Dictionary<string, WriteBackRuleElement>();
            foreach (WriteBackRuleElement item in lstWriteBackRule)
            {
                _logHelper.AddWBRuleInfo(item);//记录规则, 用于日志
                _dctWriteBackRules[item.Id] = item;
                // A rule is normal only when ForbidStatus equals "A" and SysStatus equals "0",
                // both compared case-insensitively, and Formula, SourceCommitFieldKey and
                // SourceFormId are all non-blank. Rules that are not normal are skipped when rows
                // are created from flow lines and auto-fit maps.
                item.IsNormal = StringUtils.EqualsIgnoreCase(item.ForbidStatus, "A") && StringUtils.EqualsIgnoreCase(item.SysStatus,"0")
                    && !string.IsNullOrWhiteSpace(item.Formula) && !string.IsNullOrWhiteSpace(item.SourceCommitFieldKey) 
                    && !string.IsNullOrWhiteSpace(item.SourceFormId);
                // Only normal rules enter the auto-fit maps, so a disabled rule flagged
                // AutoFitAllFlows or AutoFitFreeFlow is never auto-applied.
                if (item.AutoFitAllFlows && item.IsNormal)
                    _dctAutoFitAllRules[item.Id] = item;
                if (item.AutoFitFreeFlow && item.IsNormal)
                    _dctAutoFitFreeRules[item.Id] = item;

                // Any exception from BuildRuleMapping is swallowed, for example the one
                // LoadEntityTableNumber throws when the source commit field does not exist. The
                // rule then stays in _dctWriteBackRules without a mapping, and its status is not
                // logged.
                try
                {
                    BuildRuleMapping(model, item);
                    _logHelper.AddWBRuleInfo(item.Id, WBMsgType.statusNormal, item.IsNormal);//记录规则状态, 用于日志
                }
                catch { }
            }
            return lstWriteBackRule;
        }

        private List<string> GetLinkSFormId(AED<Row<Id>> aed, List<string> lstHisBFTbNumber)
        {
            // Gathers the distinct tables of the source ids. Edited rows contribute only their
            // current side, Item1.
            List<string> lstTableNumber = new List<string>();
            #region 当前的源单的设计过程
            foreach (var item in aed.AddList)
            {
                if (!lstTableNumber.Contains(item.SId.Tbl))
                    lstTableNumber.Add(item.SId.Tbl);
            }
            foreach (var item in aed.EditList)
            {
                if (!lstTableNumber.Contains(item.Item1.SId.Tbl))
                    lstTableNumber.Add(item.Item1.SId.Tbl);
            }
            foreach (var item in aed.DeleteList)
            {
                if (!lstTableNumber.Contains(item.SId.Tbl))
                    lstTableNumber.Add(item.SId.Tbl);
            } 
            #endregion

            #region 之前有设计过程，但不是当前源单的节点。
            // Adds tables from earlier flow records that are not among the current source tables.
            foreach (var item in lstHisBFTbNumber)
            {
                if (!lstTableNumber.Contains(item))
                {
                    lstTableNumber.Add(item);
                }
            } 
            #endregion
            List<string> lstHisFormId = new List<string>();
            //通过物理表名，找到业务对象
            BusinessFlowMetadataReader metaReader = new BusinessFlowMetadataReader(Context);
            foreach (var item in lstTableNumber)
            {
                // Tables with no table definition are skipped. Several tables belonging to one
                // form add that form id once.
                TableDefine defie = metaReader.GetTableDefine(item);
                if (defie != null && !lstHisFormId.Contains(defie.FormId))
                    lstHisFormId.Add(defie.FormId);
            }
            return lstHisFormId;
        }

        private void FillWriteBackRuleInfo(WRule<Id> tRule, Row<Id> sRow)
        {
            // The SId is always copied from the source row, and SRs entries whose SId is null
            // inherit it. The form and field values below are copied only when a mapping exists,
            // so a rule whose mapping failed to build keeps its earlier values.
            tRule.SId = sRow.SId;
            if (tRule.SRs != null)
            {
                foreach (var rule in tRule.SRs)
                {
                    if (rule.SId == null)
                    {
                        rule.SId = sRow.SId;
                    }
                }
            }
            if (_dctRuleMapping.ContainsKey(tRule.Id))
            {
                RuleMapping mapping = this._dctRuleMapping[tRule.Id];
                tRule.SForm = mapping.Rule.SourceFormId;
                tRule.SFld = mapping.Rule.SourceCommitFieldKey;
                tRule.TFld = mapping.Rule.TargetControlFieldKey;
                // A blank OperationNumber makes Op "Save". WT takes the numeric value of the
                // rule's WriteBackType.
                tRule.Op = string.IsNullOrWhiteSpace(mapping.Rule.OperationNumber) ? "Save" : mapping.Rule.OperationNumber;
                tRule.WT = (int)mapping.Rule.WriteBackType;
            }
        }

        /// <summary>
        /// 为一行源单数据生成反写行
        /// </summary>
        /// <param name="model"></param>
        /// <param name="row"></param>
        private void CreateArticulationRowWriteBackRows(IDynamicFormModel model, Row<Id> row)
        {
            // Rules already present on the row are collected first so that no second row is
            // created for them.
            HashSet<string> hsExistRuleIds = new HashSet<string>();
            foreach (WRule<Id> item in row.WRules)
            {
                //审核的时候，有些规则起作用
                if (!hsExistRuleIds.Contains(item.Id))
                    hsExistRuleIds.Add(item.Id);
            }

            //获取流向线上绑定的反写规则
            LineElement lineElement = null;
            // A null FId formats as an empty string, so such rows share the key ",LId" and cache a
            // null line.
            string flowKey = string.Format("{0},{1}", row.FId, row.LId);
            if (!_dctFlowLines.TryGetValue(flowKey, out lineElement))
            {
                FlowElement flow = null;
                if (row.FId != null && this._dctFlows.TryGetValue(row.FId, out flow))
                {
                    flow.TryGetLine(row.LId, ref lineElement);
                }
                _dctFlowLines[flowKey] = lineElement;
            }
            // When the row has a flow line, only normal rules bound to that line are created,
            // followed by AutoFitAllFlows rules. Rows without a line get AutoFitFreeFlow rules
            // instead.
            if (lineElement != null)
            {
                foreach (string id in lineElement.WriteBackRuleIds)
                {
                    WriteBackRuleElement rule = null;
                    if (!hsExistRuleIds.Contains(id) && _dctWriteBackRules.TryGetValue(id, out rule) && rule.IsNormal)
                    {
                        CreateArticulationRowWriteBackRow(model, row, rule);
                        //排除掉已经造出的反写行
                        hsExistRuleIds.Add(rule.Id);
                    }
                }

                // The ids created from the line's bindings were added to hsExistRuleIds, so a rule
                // that is both bound to the line and auto-fit is created only once.
                foreach (var item in _dctAutoFitAllRules)
                {
                    WriteBackRuleElement rule = item.Value;
                    if (!hsExistRuleIds.Contains(rule.Id))
                    {
                        CreateArticulationRowWriteBackRow(model, row, rule);
                    }
                }
            }
            else
            {
                foreach (var item in _dctAutoFitFreeRules)
                {
                    WriteBackRuleElement rule = item.Value;
                    if (!hsExistRuleIds.Contains(rule.Id))
                    {
                        CreateArticulationRowWriteBackRow(model, row, rule);
                    }
                }
            }
        }

        /// <summary>
        /// 建立规则和条件公式，表达式公式的关系
        /// </summary>
        /// <returns></returns>
        private RuleMapping BuildRuleMapping(IDynamicFormModel model, WriteBackRuleElement rule)
        {
            // Cached per rule Id, so the plug-in event below and all compilation happen once per
            // rule.
            RuleMapping mapping = null;
            if (_dctRuleMapping.TryGetValue(rule.Id, out mapping))
                return mapping;
            WriteBackValuePrecisionEventArgs eventArgs = new WriteBackValuePrecisionEventArgs()
            {
                RuleId = rule.Id,
                Cancel = false
            };
            // A plug-in can set Cancel to turn off rounding for this rule. The result is stored on
            // the rule as IsCancelPrecision.
            this.EventsProxy.FireCancelWriteBackValuePrecision(eventArgs);
            rule.IsCancelPrecision = eventArgs.Cancel;

            mapping = new RuleMapping();
            mapping.Rule = rule;
            //判断下，是不是应该审核前一定是C才计算
            if (!string.IsNullOrWhiteSpace(rule.Condition))
            {
                Field can_sttus_Field = TargetBusinessInfo.GetBillStatusField();
                // Both tests are case-insensitive substring checks. The condition only needs to
                // contain the bill status field key and the literal "'C'" somewhere; their
                // positions relative to each other are not checked.
                if (can_sttus_Field != null && rule.Condition.IndexOf(can_sttus_Field.Key, StringComparison.OrdinalIgnoreCase) >= 0
                        && rule.Condition.IndexOf("'C'", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    mapping.RunByAuditStatus = true;
                }
            }

            bool isHeadEntity = false;
            // Throws when the source commit field does not exist. Otherwise it returns the source
            // table number and sets isHeadEntity when the field sits on a header or sub-header
            // entity.
            string tableNumber = LoadEntityTableNumber(rule, ref isHeadEntity);
            rule.SourceTableName = tableNumber;//源单物理表名, 可能是子表, 也可能是单表
            rule.IsCommitToHeadEntity = isHeadEntity;//提交字段是否在Header表上
            _logHelper.AddWBRuleInfo(rule.Id, WBMsgType.isWBHeader, isHeadEntity);

            // Blank formulas translate to null expressions. BuildVerifyParameter tests
            // ConditionExpression for null to decide whether a condition parameter is built.
            rule.ConditionExpression = TranslateFormula(rule.Condition);
            rule.ExcessCheckExpression = TranslateFormula(rule.ExcessCheckFormula);
            rule.ExcessSelectExpression = TranslateFormula(rule.ExcessSelectFormula);
            rule.MaxDistributeExpression = TranslateFormula(rule.MaxDistributeFormula);
            rule.CloseCheckExpression = TranslateFormula(rule.CloseCheckFormula);

            #region 从公式（主动过程）右端提取字段列表，构造反写字段与反写表达式的关系
            // Must run before BuildVerifyParameter, which reads rule.Expression and UseLinkEntity.
            // It must also run before BuildFieldScaleMapping, which reads rule.FormulaKeys.
            ReplaceWriteBackFormula(rule, mapping);
            #endregion

            #region 构造用于计算的参数
            this.BuildVerifyParameter(model, mapping);
            #endregion

            #region 通过公式，找到参与反写计算的小数精度的关系——字段属性支持运行时动态修改
            BuildFieldScaleMapping(mapping);
            #endregion
            // The mapping is cached only after every step succeeds. If any step throws, there is
            // no entry and the next call rebuilds from the start.
            this._dctRuleMapping[rule.Id] = mapping;
            return mapping;
        }

        /// <summary>
        /// 公式换为LinkEntity的形式，但是后台字段依然在正确的实体上
        /// </summary>
        /// <param name="rule"></param>
        private void ReplaceWriteBackFormula(WriteBackRuleElement rule, RuleMapping ruleMapping)
        {
            // Rewrites the formula so that variables naming link-entity write-back fields use the
            // link entity's prefixed key. The result is compiled into rule.Expression.
            string formula = rule.Formula;
            string entityKey = LinkEntity.ParentEntityKey;
            bool useLinkEntity = false;
            string wbFieldKey = string.Empty;
            // Extracts the variable names used on the formula's right side. These also become
            // rule.FormulaKeys for scale lookup.
            string[] formulaFields = CalcExprParser.GetExprVariables(formula, BFUtils.GetExprssionTip(rule));//提取用于计算的字段, 数量待定
            foreach (var item in formulaFields)
            {
                if (!string.IsNullOrWhiteSpace(item))
                {
                    foreach (var tItem in LinkEntity.WriteBackFieldKeys)
                    {
                        if (StringUtils.EqualsIgnoreCase(item, tItem))
                        {
                            string linkKey = string.Format("{0}_{1}", LinkEntity.Key, tItem);
                            // For a formula "A*2" where A is among WriteBackFieldKeys and
                            // LinkEntity.Key is "L", the formula becomes "L_A*2".
                            formula = formula.Replace(item, linkKey);
                            useLinkEntity = true;
                            entityKey = LinkEntity.Key;
                            // When several variables match, the last match decides
                            // TargetControlFieldKey and entityKey. With no match, entityKey stays
                            // ParentEntityKey and TargetControlFieldKey is empty.
                            wbFieldKey = tItem;
                            break;
                        }
                    }
                }
            }
            //拼写完用于计算的公式后，可以翻译为表达式，进行词法、语法分析
            rule.Expression = TranslateFormula(formula);
            rule.UseLinkEntity = useLinkEntity;
            rule.TargetControlFieldKey = wbFieldKey;
            rule.FormulaKeys = formulaFields;//计算公式右端包含的字段列表
            // Looks up a field by the whole rewritten formula, so a field is found only when the
            // formula is a single field key. For "A*2" there is no field, FormulaFieldProperty
            // stays null and the value is later computed from the expression.
            Field field = TargetBusinessInfo.GetField(formula);
            if (field is Field && StringUtils.EqualsIgnoreCase(field.EntityKey, entityKey))
            {
                ruleMapping.FormulaFieldProperty = field.DynamicProperty;
            }
        }

        /// <summary>
        /// 构造用于计算的参数
        /// </summary>
        /// <returns></returns>
        private void BuildVerifyParameter(IDynamicFormModel model, RuleMapping ruleMapping)
        {
            // RowModel is always bound to ParentEntityKey; GetQtyEtcFieldScale later uses it to
            // reach control fields. The formula parameter uses the link entity when the formula
            // was rewritten to link-entity keys, so its variable names resolve.
            WriteBackRuleElement rule = ruleMapping.Rule;
            ruleMapping.RowModel = new DynamicRowModel(LinkEntity.ParentEntityKey, TargetBusinessInfo);
            DynamicRowModel rowModel = null;
            if (rule.UseLinkEntity)
            {
                rowModel = new DynamicRowModel(LinkEntity.Key, TargetBusinessInfo);
            }
            else
            {
                rowModel = ruleMapping.RowModel;
            }
            ruleMapping.FormulaVerifyParameter = new VerifyExpressionParameter(rowModel, rule.Expression, GetFunctionLib(this.Context));
            ruleMapping.FormulaVerifyParameter.Context = base.Context;
            ruleMapping.FormulaVerifyParameter.ErrorTip = BFUtils.GetExprssionTip(rule);
            // A condition parameter is built only when the rule has a condition. It is bound to
            // the shared model on ParentEntityKey, not to a row model.
            if (rule.ConditionExpression != null)
            {
                ruleMapping.ConditionVerifyParameter = new VerifyExpressionParameter(model, LinkEntity.ParentEntityKey, rule.ConditionExpression, GetFunctionLib(this.Context));
                ruleMapping.ConditionVerifyParameter.ErrorTip = BFUtils.GetExprssionTip(rule);
                ruleMapping.ConditionVerifyParameter.Context = this.Context;
            }
        }

        private void BuildFieldScaleMapping(RuleMapping ruleMapping)
        {
            // Builds one scale mapping per formula variable that names a target field.
            // GetMaxFieldScale later takes the largest scale across them.
            WriteBackRuleElement rule = ruleMapping.Rule;
            ruleMapping.FieldScaleMapping = new Dictionary<string, FieldScaleMapping>();
            foreach (var item in rule.FormulaKeys)
            {
                if (!string.IsNullOrWhiteSpace(item))
                {
                    Field field = TargetBusinessInfo.GetField(item);
                    if (field != null)
                    {
                        FieldScaleMapping scalemap = new FieldScaleMapping();
                        scalemap.Field = field as DecimalField;
                        if (field is QtyField)
                        {
                            scalemap.ControlField = field.ControlField as BaseDataField;
                            scalemap.ScaleFieldKey = "FPrecision";
                            scalemap.RoundPropName = "RoundType";
                        }
                        else if (field is PriceField)
                        {
                            scalemap.ControlField = field.ControlField as BaseDataField;
                            scalemap.ScaleFieldKey = "FPriceDigits";
                            scalemap.RoundPropName = "RoundType";
                        }
                        else if (field is AmountField)
                        {
                            scalemap.ControlField = field.ControlField as BaseDataField;
                            scalemap.ScaleFieldKey = "FAmountDigits";
                            scalemap.RoundPropName = "RoundType";
                        }
                        else if (!(field is DecimalField)) //如果字段不是Qty、Price、Amount，则为普通的数据类型字段
                        {
                            continue;
                        }
                        if (scalemap.ControlField != null)
                        {
                            // The property name is resolved once here; the property object is
                            // resolved per control row type later. InSampleEntity lets
                            // GetQtyEtcFieldScale read the control value straight from the row.
                            scalemap.ScalePropName = scalemap.ControlField.GetRefPropertyNameByKey(scalemap.ScaleFieldKey);//动态属性对象
                            if (StringUtils.EqualsIgnoreCase(scalemap.ControlField.EntityKey, LinkEntity.ParentEntityKey))
                            {
                                scalemap.InSampleEntity = true;//基本信息和反写关系字段都在同一个实体上，可以快速反写
                            }
                        }
                        ruleMapping.FieldScaleMapping[item] = scalemap;
                    }
                }
            }
        }

        private BOSExpression TranslateFormula(String formula)
        {
            // Blank or whitespace formulas yield null rather than an empty expression.
            if (string.IsNullOrWhiteSpace(formula))
            {
                return null;
            }
            BOSExpression exp = new BOSExpression(formula, ExpressionKind.Command, null, false);
            return exp;
        }

        private void FillSheetWriteBackRows(IDynamicFormModel model, AED<Row<Id>> aed, Dictionary<string, RouteTreeNode> routeTrees)
        {
            // Each row's bill header becomes the model's DataObject before filling, so conditions
            // evaluate against that row's own header. Edited rows fill from Item1 and log Item2 as
            // history. Deleted rows are logged as history too.
            foreach (var item in aed.AddList)
            {
                model.DataObject = DynamicFormModelHelper.GetHeadDataObject(item.DataEntity);
                this.FillArticulationRowWriteBackRows(model, item, routeTrees);
            }
            foreach (var item in aed.EditList)
            {
                model.DataObject = DynamicFormModelHelper.GetHeadDataObject(item.Item1.DataEntity);
                this.FillArticulationRowWriteBackRows(model, item.Item1, routeTrees);
                _logHelper.AddHistoryInfo(item.Item2);
            }
            foreach (var item in aed.DeleteList)
            {
                model.DataObject = DynamicFormModelHelper.GetHeadDataObject(item.DataEntity);
                this.FillArticulationRowWriteBackRows(model, item, routeTrees);
                _logHelper.AddHistoryInfo(item);
            }
        }

        /// <summary>
        /// 根据公式填充反写行的金额
        /// </summary>
        /// <param name="articulationRow"></param>
        /// <param name="writebackrow"></param>
        /// <param name="ruleMapping"></param>
        private void FillWriteBackRowAmount(IDynamicFormModel model, Row<Id> articulationRow, WRule<Id> writebackrow,
            RuleMapping ruleMapping)
        {
            // Scale and round mode are computed and stored on the row in every case, even when the
            // branch taken below does not round.
            RoundMode roundMode = RoundMode.Round;
            int scale = this.GetMaxFieldScale(articulationRow, ruleMapping, out roundMode);
            writebackrow.TFld = ruleMapping.Rule.TargetControlFieldKey;
            writebackrow.Scale = scale;
            writebackrow.RoundMode = roundMode;
            DynamicObject rootDataObject = articulationRow.DataEntity;
            // The evaluation row must match the entity that BuildVerifyParameter bound the formula
            // to, so rules using link-entity keys evaluate against DataLinkEntity.
            if (ruleMapping.Rule.UseLinkEntity)
            {
                rootDataObject = articulationRow.DataLinkEntity;
            }
            ruleMapping.FormulaVerifyParameter.ActiveRow = rootDataObject;
            // There are three cases. When WT equals the CVal write-back type, the raw expression
            // value goes unrounded into CVal. For a single-field formula, the field value is read
            // directly without rounding. Otherwise the expression is evaluated and rounded, so
            // 1.236 with scale 2 and Round gives 1.24, while IsCancelPrecision keeps 1.236.
            if (writebackrow.WT == (int)ConstString.WriteBackType.CVal)
            {
                writebackrow.CVal = CalcExprParser.GetExpressionValue(ruleMapping.FormulaVerifyParameter);
                _logHelper.AddWBRowInfo(writebackrow.Id, articulationRow, WBMsgType.expValue, writebackrow.CVal);
            }
            else if (ruleMapping.FormulaFieldProperty != null)
            {
                writebackrow.Val = Convert.ToDecimal(ruleMapping.FormulaFieldProperty.GetValue(rootDataObject));
                _logHelper.AddWBRowInfo(writebackrow.Id, articulationRow, WBMsgType.expValue, writebackrow.Val);
            }
            else
            {
                decimal amount = Convert.ToDecimal(CalcExprParser.GetExpressionValue(ruleMapping.FormulaVerifyParameter));
                if (writebackrow.IsCancelPrecision)
                    writebackrow.Val = amount;
                else
                    writebackrow.Val = MathUtil.Round(amount, scale, roundMode);
                _logHelper.AddWBRowInfo(writebackrow.Id, articulationRow, WBMsgType.expValue, writebackrow.Val);
            }
        }

        /// <summary>
        /// 获取小数精度位数，公式精度++、金额++、单价++
        /// </summary>
        /// <param name="articulationRow"></param>
        /// <param name="ruleMapping"></param>
        /// <returns></returns>
        private int GetMaxFieldScale(Row<Id> articulationRow, RuleMapping ruleMapping, out RoundMode roundMode)
        {
            // Returns the largest scale across all mapped fields; with scales 2 and 4 the result
            // is 4. With no mappings the result is 0 with Round. roundMode keeps the value set by
            // the last mapping that has a ControlField, whichever mapping gave the largest scale.
            int maxScale = 0;
            roundMode = RoundMode.Round;
            foreach (var item in ruleMapping.FieldScaleMapping)
            {
                FieldScaleMapping mapping = item.Value;
                int scale = 0;
                if (mapping.ControlField != null)
                {
                    scale = this.GetQtyEtcFieldScale(articulationRow, ruleMapping.RowModel, mapping, out roundMode);
                }
                else
                {
                    scale = mapping.Field.FieldScale;
                }
                if (scale > maxScale)
                    maxScale = scale;
            }
            return maxScale;
        }

        /// <summary>
        /// 根据物料基本资料取精度
        /// </summary>
        /// <param name="articulationRow"></param>
        /// <param name="rowModel"></param>
        /// <param name="scaleMapping"></param>
        /// <returns></returns>
        private int GetQtyEtcFieldScale(Row<Id> articulationRow, DynamicRowModel rowModel, FieldScaleMapping scaleMapping, out RoundMode roundMode)
        {
            //如果物料基本资料又在子实体上，则无法根据物料基本资料取到精度
            //需要反查一个子实体行引用数据作为rowModel的上下文
            roundMode = RoundMode.Round;
            // type starts at 1, which maps to Round when no round-type value is found below. The
            // field's FieldScale is the fallback whenever no control row or scale property is
            // available.
            int scale = 0;
            int type = 1; //默认四舍五入
            DynamicObject controlRow = null;
            if (scaleMapping.InSampleEntity)
            {
                //基本资料和反写关系数据都在子实体上
                controlRow = scaleMapping.ControlField.DynamicProperty.GetValue(articulationRow.DataEntity) as DynamicObject;
            }
            else
            {
                //基本资料在子实体，反写关系字段在单据体
                rowModel.SetRowContext(articulationRow.DataEntity, -1);
                // Row index -1 makes the row model resolve the control field from the row's
                // DataEntity. A null value or a null ActiveObject leaves controlRow null, and
                // FieldScale is used.
                dynamic controlData = rowModel.GetFieldValue(scaleMapping.ControlField.Key);
                if (controlData != null)
                {
                    controlRow = controlData.ActiveObject as DynamicObject;
                }
            }
            if (controlRow == null)
            {
                scale = scaleMapping.Field.FieldScale;//缺省的精度
                return scale;
            }
            // The scale property is cached on the shared FieldScaleMapping, so rows processed
            // later reuse the property found on the first control row's type.
            if (scaleMapping.ScaleProperty == null)
            {
                //两个实体的物料ID的属性名称类似，不一定在一个实体上，因此没有缓存属性名称字符串屏蔽实体数据
                DynamicProperty property = null;
                if (!controlRow.DynamicObjectType.Properties.TryGetValue(scaleMapping.ScalePropName, out property))
                {
                    scale = scaleMapping.Field.FieldScale;
                    return scale;
                }
                scaleMapping.ScaleProperty = property;
            }
            // The scale value read from the control row must convert to an integer.
            scale = Convert.ToInt32(scaleMapping.ScaleProperty.GetValue(controlRow));
            // When the round property is missing, RoundProperty stays null, so the lookup is
            // repeated for later rows and the round type is resolved from the field or the
            // default.
            if (scaleMapping.RoundProperty == null)
            {
                DynamicProperty property = null;
                controlRow.DynamicObjectType.Properties.TryGetValue(scaleMapping.RoundPropName, out property);
                scaleMapping.RoundProperty = property;
            }
            // A QtyField uses its own RoundType. Only when that is 0 does it fall back to the
            // control row's non-blank round value. Other fields take the control row's value when
            // the property exists, and otherwise keep 1.
            if (scaleMapping.Field is Kingdee.BOS.Core.Metadata.FieldElement.QtyField)
            {
                type = (scaleMapping.Field as Kingdee.BOS.Core.Metadata.FieldElement.QtyField).RoundType;
                //QtyField的RoundType属性在前端字段属性做了调整 同时取值的时候需要考虑 兼容控制字段舍入类型为0 存储于物料资料的情况
                if(type ==0 && scaleMapping.RoundProperty != null){
                    string strRoundValue = Convert.ToString(scaleMapping.RoundProperty.GetValue(controlRow));
                    if( !string.IsNullOrWhiteSpace(strRoundValue))
                        type = Convert.ToInt32(strRoundValue);
                }
            }
            else if (scaleMapping.RoundProperty != null)
            {
                type = Convert.ToInt32(scaleMapping.RoundProperty.GetValue(controlRow));//无此字段，默认更改为Default
            }

            // 1 gives Round, 2 Ceiling, 3 Floor and 4 Truncate; any other value, including 0, also
            // gives Round.
            switch (type)
            {
                case 1: //四舍五入
                    roundMode = RoundMode.Round;
                    break;
                case 2: //向上五入
                    roundMode = RoundMode.Ceiling;
                    break;
                case 3: //向下五入
                    roundMode = RoundMode.Floor;
                    break;
                case 4: //出库方式舍尾(去零)
                    roundMode = RoundMode.Truncate;
                    break;
                default:
                    roundMode = RoundMode.Round;
                    break;
            }
            return scale;
        }

        /// <summary>
        /// 为某个反写关键行寻找所有上游的父节点，返回的节点是以目标表Id为键，反转树的节点为值的字典
        /// </summary>
        private Dictionary<string, List<RouteTreeNodeReverse>> SearchParentNodes(Row<Id> row, WRule<Id> writeBackRow, List<RouteTreeNode> rowFirstNodes, WriteBackRuleElement ruleElement)
        {
            // Finds the upstream nodes that a write-back row's amount should reach. The result is
            // keyed by the source row's CId. dctTakeAmountRecords is new for each call, so amounts
            // taken in one search never leak into another.
            Dictionary<string, List<RouteTreeNodeReverse>> parentNodes = new Dictionary<string, List<RouteTreeNodeReverse>>();
            Dictionary<string, decimal> dctTakeAmountRecords = new Dictionary<string, decimal>();
            RouteTreeNodeReverse routeTreeReverse = null;
            string nodeId = row.SId.CId;
            // The reversed tree is cached by CId. When no node matches, the empty result returns
            // before caching, so the search is repeated on the next call with that CId.
            if (!_dctReverseTree.TryGetValue(nodeId, out routeTreeReverse))
            {
                List<RouteTreeNode> nodeIdNodes = new List<RouteTreeNode>();
                foreach (RouteTreeNode item in rowFirstNodes)
                {
                    List<RouteTreeNode> currRowNodes = new List<RouteTreeNode>();
                    item.SearchChildNodes(row.SId, ref currRowNodes);//从当前的节点的根，查找出子节点
                    nodeIdNodes.AddRange(currRowNodes);
                }
                if (nodeIdNodes.Count == 0)
                {
                    return parentNodes;
                }
                routeTreeReverse = new RouteTreeNodeReverse(nodeIdNodes);
                _dctReverseTree[nodeId] = routeTreeReverse;//反转树缓存起来后续使用
            }

            if (routeTreeReverse == null)
            {
                return parentNodes;
            }
            decimal amount = 0;
            string targetControlField = string.Empty;
            if (!string.IsNullOrWhiteSpace(writeBackRow.TFld))
            {
                SAmount findAmount = null;
                // The starting amount is the row's SAmounts entry whose TFld matches the
                // write-back row's TFld, and its SFld is the field followed upstream. No TFld or
                // no match leaves an empty field and 0, so the upward walk passes zero amounts.
                if (row.SAmounts.Count == 1)
                {
                    if (StringUtils.EqualsIgnoreCase(writeBackRow.TFld, row.SAmounts[0].TFld))
                    {
                        findAmount = row.SAmounts[0];
                    }
                }
                else if (row.SAmounts.Count > 0)
                {
                    findAmount = row.SAmounts.FirstOrDefault(item => StringUtils.EqualsIgnoreCase(writeBackRow.TFld, item.TFld));
                }
                if (findAmount != null)
                {
                    targetControlField = findAmount.SFld;
                    amount = findAmount.Val;
                }
            }

            SearchParentNodesInTree(routeTreeReverse, ruleElement, targetControlField, amount, ref parentNodes, ref dctTakeAmountRecords);
            return parentNodes;
        }

        /// <summary>
        ///     先序遍历寻找父节点
        /// </summary>
        /// <param name="routeTreeReverse">起始节点</param>
        /// <param name="ruleElement">反写规则</param>
        /// <param name="targetControlField">应从源单取得反写金额的字段</param>
        /// <param name="amount">反写金额</param>
        /// <param name="parentNodes">查找到的反写数据来源节点</param>
        private void SearchParentNodesInTree(RouteTreeNodeReverse routeTreeReverse, WriteBackRuleElement ruleElement, string targetControlField, decimal amount,
            ref Dictionary<string, List<RouteTreeNodeReverse>> parentNodes, ref Dictionary<string, decimal> dctTakeAmountRecords)
        {
            // A pre-order walk that stops at the first source node on each path. Nodes above a
            // source node are never visited.
            if (IsWriteBackSourceNode(routeTreeReverse.Id, ruleElement))
            {
                AddNodeToReturnList(routeTreeReverse, ruleElement.SourceTableName, targetControlField, amount, ref parentNodes, ref dctTakeAmountRecords);
                return;
            }

            if (routeTreeReverse.ParentNodes.Count == 0)
            {
                return;
            }
            // Without a field to follow, every parent is searched with 0 and no field. There is
            // nothing to distribute, and the walk only finds where the source nodes are.
            if (string.IsNullOrWhiteSpace(targetControlField))   //如果表上没有选择反写字段，则金额为0
            {
                foreach (var item in routeTreeReverse.ParentNodes)
                {
                    SearchParentNodesInTree(item, ruleElement, string.Empty, 0, ref parentNodes, ref dctTakeAmountRecords);
                }
                return;
            }
            //搜索上游节点
            SearchParentNodesAfterDistribute(routeTreeReverse, ruleElement, targetControlField, amount, ref parentNodes, ref dctTakeAmountRecords);
        }

        /// <summary>
        ///     将反写来源节点加入反返回列表
        /// </summary>
        /// <param name="routeTreeReverse">起始节点</param>
        /// <param name="sourceTableNumber">反写来源物理表名</param>
        /// <param name="targetControlField">应从源单取得反写金额的字段</param>
        /// <param name="amount">反写金额</param>
        /// <param name="parentNodes">查找到的反写数据来源节点</param>
        private void AddNodeToReturnList(RouteTreeNodeReverse routeTreeReverse, string sourceTableNumber, string targetControlField, decimal amount,
            ref Dictionary<string, List<RouteTreeNodeReverse>> parentNodes, ref Dictionary<string, decimal> dctTakeAmountRecords)
        {
            // When the same CId is reached more than once, amounts add up. A first hit of 4
            // followed by a hit of 6 leaves both nodes with MaxAmount 10 and a record of 10.
            var isHaveSourceControlField = !string.IsNullOrWhiteSpace(targetControlField);
            //记录单据头反写数量为下级分配处理准备好额度

            string cid = routeTreeReverse.Id.CId;
            decimal existsAmount = 0;
            dctTakeAmountRecords.TryGetValue(cid, out existsAmount);
            List<RouteTreeNodeReverse> items = null;
            if (parentNodes.TryGetValue(cid, out items))
            {
                foreach (RouteTreeNodeReverse item in items)
                {
                    // Earlier nodes for this CId are all raised to the new total and marked as
                    // recorded, even when the current hit carries no field.
                    item.HadRecordTakeAmount = true;
                    item.MaxAmount = amount + existsAmount;
                }
            }
            else
            {
                items = new List<RouteTreeNodeReverse>();
            }
            // Only the newly added node's flag depends on whether a source field was followed.
            routeTreeReverse.HadRecordTakeAmount = isHaveSourceControlField;
            routeTreeReverse.MaxAmount = amount + existsAmount;
            items.Add(routeTreeReverse);
            parentNodes[cid] = items;
            dctTakeAmountRecords[cid] = amount + existsAmount;
        }

        /// <summary>
        ///     先序遍历寻找父节点，反写之后存在多个上游节点，分配处理
        /// </summary>
        /// <param name="routeTreeReverse">起始节点</param>
        /// <param name="ruleElement">反写规则</param>
        /// <param name="targetControlField">应从源单取得反写金额的字段</param>
        /// <param name="amount">反写金额</param>
        /// <param name="parentNodes">查找到的反写数据来源节点</param>
        private void SearchParentNodesAfterDistribute(RouteTreeNodeReverse routeTreeReverse, WriteBackRuleElement ruleElement, string targetControlField, decimal amount,
            ref Dictionary<string, List<RouteTreeNodeReverse>> parentNodes, ref Dictionary<string, decimal> dctTakeAmountRecords)
        {
            // When this node already holds a record, its record and the records of all its
            // ancestors are removed before recomputing. This keeps amounts from a previous pass
            // through the node from being counted again.
            decimal valTackAmount = 0;
            //有源节点多个的，保证只能被选择一次
            if (dctTakeAmountRecords.TryGetValue(routeTreeReverse.Id.CId, out valTackAmount))
            {
                ClearParentNodesCalRecord(routeTreeReverse, ref dctTakeAmountRecords);
            }
            if (routeTreeReverse.ParentNodes.Count == 1)
            {
                //单上游节点直接传递，单没有提交目标字段（自定义逻辑传递到上游）
                RouteTreeNodeReverse parentNode = routeTreeReverse.ParentNodes[0];
                string tSField = string.Empty;
                decimal maxDistributeAmount = this.SearchTackAmount(parentNode, targetControlField, ref tSField);
                int mathSign = 1;
                // The sign flips when the amount and the parent's available amount have opposite
                // signs. An amount of -10 against an available 6 makes mathSign -1, so the parent
                // is searched with -6.
                if ((amount < 0 && maxDistributeAmount > 0) || (amount > 0 && maxDistributeAmount < 0))
                {
                    mathSign = -1;
                }
                //反写数量和最大可分配数量之间取较小的值
                if (mathSign > 0 && amount != 0)
                {
                    // With matching signs, the smaller value is passed on. An amount of 4 against
                    // 6 available gives 4, and 10 against 6 gives 6. A zero amount passes the full
                    // available amount.
                    maxDistributeAmount = maxDistributeAmount > amount ? amount : maxDistributeAmount;
                }
                dctTakeAmountRecords[routeTreeReverse.Id.CId] = maxDistributeAmount;
                decimal realAmount = maxDistributeAmount * mathSign;
                SearchParentNodesInTree(parentNode, ruleElement, tSField, realAmount, ref parentNodes, ref dctTakeAmountRecords);
            }
            else
            {
                // With several parents, each parent's available amount is gathered together with
                // the field it came from. The node's record holds their total.
                IDistributeLogic distribute = new TopDownLogic();//默认为自上而下的逻辑
                distribute.DistributeRows = new List<DistributeRow>();
                List<string> parentTSField = new List<string>(routeTreeReverse.ParentNodes.Count);
                decimal totalMaxAmount = 0;
                foreach (var item in routeTreeReverse.ParentNodes)
                {
                    string tSField = string.Empty;
                    var maxAmount = this.SearchTackAmount(item, targetControlField, ref tSField);
                    parentTSField.Add(tSField);
                    totalMaxAmount = totalMaxAmount + maxAmount;
                    distribute.DistributeRows.Add(new DistributeRow() { MaxDistributeAmount = maxAmount });
                }
                int mathSign = 1;
                // A single sign is applied to all parents. It flips when the amount and the total
                // available amount have opposite signs.
                if (amount * totalMaxAmount < 0)
                {
                    mathSign = -1;
                }
                distribute.Amount = totalMaxAmount;
                dctTakeAmountRecords[routeTreeReverse.Id.CId] = totalMaxAmount;
                int i = 0;
                foreach (var item in routeTreeReverse.ParentNodes)
                {
                    string targetSourceControlField = parentTSField[i];
                    // Each parent is searched with its own DistributeRows entry times the sign.
                    // With entries 3 and 5 and an amount of -8, the parents are searched with -3
                    // and -5.
                    decimal realAmount = distribute.DistributeRows[i].MaxDistributeAmount * mathSign;//下一次递归寻找的金额
                    SearchParentNodesInTree(item, ruleElement, targetSourceControlField, realAmount, ref parentNodes, ref dctTakeAmountRecords);
                    i++;
                }
            }
        }

        /// <summary>
        ///     从上游节点中获从源单获取反写金额
        /// </summary>
        /// <param name="parentNode">上游节点</param>
        /// <param name="targetControlField">获取反写金额的字段</param>
        /// <param name="sourceControlField">获取后该项目反写选中的字段</param>
        /// <returns></returns>
        private decimal SearchTackAmount(RouteTreeNodeReverse parentNode, string targetControlField, ref string sourceControlField)
        {
            // A single entry must match targetControlField to count; with more entries the first
            // match is taken. When nothing matches, 0 is returned and sourceControlField keeps the
            // value the caller passed in.
            decimal amount;
            SAmount sa = null;
            switch (parentNode.SAmountList.Count)
            {
                case 1:
                    if (StringUtils.EqualsIgnoreCase(targetControlField, parentNode.SAmountList[0].TFld))
                    {
                        sa = parentNode.SAmountList[0];
                    }
                    break;
                case 0:
                    break;
                default:
                    sa = parentNode.SAmountList.FirstOrDefault(item => StringUtils.EqualsIgnoreCase(targetControlField, item.TFld));
                    break;
            }
            if (sa != null)
            {
                sourceControlField = sa.SFld;
                amount = sa.Val;
            }
            else
            {
                amount = 0;
            }
            return amount;
        }

        /// <summary>
        /// 清理本次树操作过程中已经设置为分配好额度的节点
        /// </summary>
        /// <param name="routeTreeReverse"></param>
        /// <param name="dctTakeAmountRecords"></param>
        private void ClearParentNodesCalRecord(RouteTreeNodeReverse routeTreeReverse, ref Dictionary<string, decimal> dctTakeAmountRecords)
        {
            // Returns at once only when the dictionary is already empty on entry. Otherwise it
            // removes this node's CId and recurses into every parent, so an ancestor shared by
            // several paths is visited once per path.
            if (dctTakeAmountRecords.Count == 0)
            {
                return;
            }
            if (dctTakeAmountRecords.Keys.Contains(routeTreeReverse.Id.CId))
            {
                dctTakeAmountRecords.Remove(routeTreeReverse.Id.CId);
            }
            foreach (var item in routeTreeReverse.ParentNodes)
            {
                ClearParentNodesCalRecord(item, ref dctTakeAmountRecords);
            }
        }

        /// <summary>
        /// 判断是否反写来源节点
        /// </summary>
        /// <param name="parendNodeId"></param>
        /// <param name="ruleElement"></param>
        /// <returns></returns>
        private bool IsWriteBackSourceNode(Id parendNodeId, WriteBackRuleElement ruleElement)
        {
            // A node is a source when its table equals the rule's source table. For rules
            // committing to a header entity, a node is also a source when its table belongs to the
            // rule's source form, which needs a table-definition read per check.
            if (StringUtils.EqualsIgnoreCase(parendNodeId.Tbl, ruleElement.SourceTableName))
                return true;
            if (ruleElement.IsCommitToHeadEntity)
            {
                string formId = LoadRouteNodeFormId(parendNodeId.Tbl);
                if (StringUtils.EqualsIgnoreCase(formId, ruleElement.SourceFormId))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// 创建路由树
        /// </summary>
        /// <param name="aed"></param>
        /// <returns></returns>
        private Dictionary<string, RouteTreeNode> BuildRouteTree(AED<Row<Id>> aed,List<string> lstMasterIds)
        {
            // The tree is built only when needed; an empty dictionary tells later steps that there
            // are no route trees.
            var routeTreeRet = new Dictionary<string, RouteTreeNode>();
            bool isMindReserveService = this.IsMindReserveService();
            // Cross-level detection runs only when no reserve service is active and earlier flow
            // records exist.
            if (!isMindReserveService && this.ExistHisBfInstance)
                isMindReserveService = this.IsNeedCrossLevel(aed);
            if (isMindReserveService)
            {
                //源头生成预留关系的业务对象，切换目标需要跨表查找上游单据，此时重建路由树
                BusinessFlowInstanceCollection routeTrees = this.LoadInstances(aed, lstMasterIds);
                routeTreeRet = this.CreateRouteTrees(routeTrees);
            }
            return routeTreeRet;
        }

        /// <summary>
        /// 判断是否需要跨功能引用，以获取路由树
        /// 
        /// 说明：1、如果记录只引用了本单据上的，则跨功能引用会提取同一个表内的路由树。
        ///      2、当记录存在多个表头上，则需要提取路由树，因为能查找到上下游方式变得复杂。
        /// </summary>
        /// <param name="aed"></param>
        /// <returns></returns>
        private bool IsNeedCrossLevel(AED<Row<Id>> aed)
        {
            // Decides whether route trees must be loaded because rows span several source tables
            // or because a rule's source is not among them. Edited rows contribute both their
            // current and their history table.
            List<string> lstSourceTableNames = new List<string>();
            List<string> lstSrcFormIds = new List<string>();

            #region 读取所有的反写的上游的单据头物理表名
            foreach (var item in aed.AddList)
            {
                if (!lstSourceTableNames.Contains(item.SId.Tbl))
                    lstSourceTableNames.Add(item.SId.Tbl);
            }
            foreach (var item in aed.EditList)
            {
                if (!lstSourceTableNames.Contains(item.Item1.SId.Tbl))
                    lstSourceTableNames.Add(item.Item1.SId.Tbl);
                if (!lstSourceTableNames.Contains(item.Item2.SId.Tbl))
                    lstSourceTableNames.Add(item.Item2.SId.Tbl);
            }
            foreach (var item in aed.DeleteList)
            {
                if (!lstSourceTableNames.Contains(item.SId.Tbl))
                    lstSourceTableNames.Add(item.SId.Tbl);
            }
            // Rows drawn from more than one source table always need route trees.
            if (lstSourceTableNames.Count > 1)
            {
                return true;
            } 
            #endregion

            #region 判断记录反查过程中是否存在下游对上游的反查
            // Source form ids are needed only when at least one mapped rule commits to a header
            // entity. Otherwise lstSrcFormIds stays empty.
            if (this._dctRuleMapping.Values.Any(x => x.Rule.IsCommitToHeadEntity))
            {
                foreach (var item in lstSourceTableNames)
                {
                    string formId = LoadRouteNodeFormId(item);
                    if (!lstSrcFormIds.Contains(formId))
                        lstSrcFormIds.Add(formId);
                }
            } 
            #endregion

            // A mapped rule whose source table is absent is skipped when it commits to a header of
            // one of the source forms. Otherwise route trees are needed if its source form is not
            // the target form itself.
            foreach (var item in this._dctRuleMapping)
            {
                WriteBackRuleElement ruleItem = item.Value.Rule;
                if (!lstSourceTableNames.Contains(ruleItem.SourceTableName))//使用反写规则的物理文件名
                {
                    //Header表该条件不成立
                    if (ruleItem.IsCommitToHeadEntity && lstSrcFormIds.Contains(ruleItem.SourceFormId))
                    {
                        continue;
                    }
                    if (!StringUtils.EqualsIgnoreCase(ruleItem.SourceFormId, this.TargetBusinessInfo.GetForm().Id))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// 判断业务服务中是否包含预留服务，注：可能还需要右键保存之类的操作
        /// </summary>
        /// <returns></returns>
        private bool IsMindReserveService()
        {
            // Looks up the operation named by CurrWriteBackOpType. It reports true when that
            // operation carries at least one non-forbidden update-reserve-link or
            // release-reserve-link service.
            bool isServiceFounded = false;
            Form targetForm = this.TargetBusinessInfo.GetForm();//获取前端业务对象

            FormOperation operation = targetForm.GetOperation(this.CurrWriteBackOpType.ToString());
            if (operation != null)  //越权后退肯定为null
            {
                List<FormBusinessService> businessServices = operation.AppBusinessService;    //取业务服务
                if (businessServices != null && businessServices.Count > 0)
                {
                    var hadReserveSerice = businessServices.Where(x => !x.IsForbidden && (x is UpdateReserveLinkBusinessServiceMeta || x is ReleaseReserveLinkBusinessServiceMeta));
                    if (hadReserveSerice.Count() > 0)
                    {
                        isServiceFounded = true;
                    }
                }
            }
            return isServiceFounded;
        }

        /// <summary>
        /// 加载实例的预留信息
        /// </summary>
        /// <param name="aed"></param>
        /// <returns></returns>
        private BusinessFlowInstanceCollection LoadInstances(AED<Row<Id>> aed, List<string> instanceMasterIds)
        {
            // Current Id values are used for added and edited rows, and SId values for deleted
            // rows, as the keys for reading stored flow instances.
            List<Id> ids = new List<Id>();
            foreach (var item in aed.AddList)
            {
                ids.Add(item.Id);
            }
            foreach (var item in aed.EditList)
            {
                ids.Add(item.Item1.Id);
            }
            //删除一定不会是当前实例
            foreach (var item in aed.DeleteList)
            {
                ids.Add(item.SId);
            }
            using (SessionScope scope = new SessionScope())
                return this.DbService.ReadBusinessFlowInstances(this.Context, _freeFlowInstanceType, instanceMasterIds, ids, BFNewInstCollection, BfTackerCollection);
        }

        private List<string> GetAllMasterIds(AED<Row<Id>> aed)
        {
            // The union of the source instance masters of all added, current-edited and deleted
            // rows, without duplicates.
            HashSet<string> tempHs = new HashSet<string>();
            foreach (var item in aed.AddList)
            {
                AddMaster(item.SourceInstanceMasters, ref tempHs);
            }
            foreach (var item in aed.EditList)
            {
                AddMaster(item.Item1.SourceInstanceMasters, ref tempHs);
            }
            foreach (var item in aed.DeleteList)
            {
                AddMaster(item.SourceInstanceMasters, ref tempHs);
            }
            return tempHs.ToList();
        }

        private void AddMaster(HashSet<string> sMasters, ref HashSet<string> tempHs)
        {
            foreach (var item in sMasters)
            {
                if (!tempHs.Contains(item))
                    tempHs.Add(item);
            }
        }

        /// <summary>
        /// 获取反写记录已经写入的物理表
        /// </summary>
        /// <param name="context"></param>
        /// <param name="masterIds"></param>
        /// <returns></returns>
        private List<string> GetBFTbNumber(Context context, List<string> masterIds)
        {
            // Reads only inside its own session scope, and only when earlier flow records exist.
            List<string> lstTbNumber = new List<string>();
            if (this.ExistHisBfInstance)
            {
                using (new SessionScope())
                {
                    lstTbNumber = BusinessFlowDataReader.GetBFTbNumber(this.Context, masterIds);
                }
            }

            return lstTbNumber;
        }


        /// <summary>
        /// 创建路由树
        /// </summary>
        /// <param name="instances">反写来源列表</param>
        /// <returns></returns>
        private Dictionary<string, RouteTreeNode> CreateRouteTrees(BusinessFlowInstanceCollection instances)
        {
            // Instances are grouped by MasterId, and each group is assembled into one tree. Groups
            // whose master instance is missing are dropped from the result.
            var routeTreeRet = new Dictionary<string, RouteTreeNode>();
            var groupInstance = new Dictionary<string, List<BusinessFlowInstance>>();
            foreach (BusinessFlowInstance item in instances)
            {
                List<BusinessFlowInstance> lst = null;
                string masterId = item.MasterId;
                if (!groupInstance.TryGetValue(masterId, out lst))
                {
                    lst = new List<BusinessFlowInstance>();
                    groupInstance[masterId] = lst;
                }
                lst.Add(item);
            }
            foreach (var item in groupInstance)
            {
                List<BusinessFlowInstance> groupInstances = item.Value;
                string masterId = item.Key;
                JoinGroupRouteTree(masterId, groupInstances, ref routeTreeRet);
            }
            return routeTreeRet;
        }

        /// <summary>
        /// 拼装路由树
        /// </summary>
        /// <param name="masterId"></param>
        /// <param name="groupInstances"></param>
        /// <param name="firstNodes"></param>
        private void JoinGroupRouteTree(string masterId, List<BusinessFlowInstance> groupInstances, ref Dictionary<string, RouteTreeNode> firstNodes)
        {
            // The instance whose Id equals the master id becomes the root. Every other instance
            // with a SourceId is filed under that SourceId as a child, and instances without one
            // are ignored.
            Dictionary<string, List<BusinessFlowInstance>> childInstance = new Dictionary<string, List<BusinessFlowInstance>>();
            BusinessFlowInstance masterInstance = null;
            foreach (var instance in groupInstances)
            {
                if (StringUtils.EqualsIgnoreCase(instance.Id, masterId))
                {
                    masterInstance = instance;
                    continue;
                }
                string sourceId = instance.SourceId;
                if (!string.IsNullOrWhiteSpace(sourceId))
                {
                    List<BusinessFlowInstance> lstOneLevelTree = null;
                    if (!childInstance.TryGetValue(sourceId, out lstOneLevelTree))
                    {
                        lstOneLevelTree = new List<BusinessFlowInstance>();
                        childInstance[sourceId] = lstOneLevelTree;
                    }
                    lstOneLevelTree.Add(instance);
                }
            }
            // Without a master instance, or when the master has no FirstNode, the group yields no
            // tree.
            if (masterInstance == null || masterInstance.FirstNode == null)
            {
                return;
            }
            FindAndJoinChildInstance(masterInstance, childInstance);
            // The node dictionary is built only after all child instances are grafted, so it
            // covers the joined nodes.
            masterInstance.FirstNode.BuildNodeDictionary();//建立路由树字典
            firstNodes[masterId] = masterInstance.FirstNode;
        }

        private void FindAndJoinChildInstance(BusinessFlowInstance parentInstance, Dictionary<string, List<BusinessFlowInstance>> dctChildInstances)
        {
            // Depth-first: each child first joins its own children, so a subtree is complete
            // before it is grafted onto its parent.
            List<BusinessFlowInstance> lst = new List<BusinessFlowInstance>();
            if (!dctChildInstances.TryGetValue(parentInstance.Id, out lst))
            {
                return;
            }
            if (lst.Count == 0)
            {
                return;
            }
            foreach (var item in lst)
            {
                this.FindAndJoinChildInstance(item, dctChildInstances);
                JoinRouteTreeNode(item.FirstNode, parentInstance.FirstNode);
            }
        }

        private void JoinRouteTreeNode(RouteTreeNode childInstanceNode, RouteTreeNode parentInstanceNode)
        {
            if (childInstanceNode == null || parentInstanceNode == null)
                return;
            // Finds the nodes in the parent tree that carry the child instance's root Id. The
            // child root's children are attached under each such node and re-parented to it.
            List<RouteTreeNode> resultNodes = new List<RouteTreeNode>();
            //在下级流程中找这个节点
            parentInstanceNode.SearchChildNodes(childInstanceNode.Id, ref resultNodes);
            foreach (RouteTreeNode item in resultNodes)//是关联节点
            {
                foreach (var tItem in childInstanceNode.ChildNodes)
                {
                    item.ChildNodes.Add(tItem);
                    tItem.ParentNode = item;
                }
            }
            // AllChildNodes of the parent root grows once per child, however many matching nodes
            // were found.
            if (resultNodes.Count > 0)
            {
                parentInstanceNode.AllChildNodes.AddRange(childInstanceNode.AllChildNodes);
            }
        }

        /// <summary>
        /// 将历史数据和当前提交数据交叉合并
        /// </summary>
        /// <param name="aed"></param>
        /// <param name="dctSrcRowsCount"></param>
        /// <returns></returns>
        private List<WRule<Id>> MergeWriteBackRowWithHistroy(AED<Row<Id>> aed, out Dictionary<string, SourceRowWriteTimes> dctSrcRowsCount)
        {
            // Pairs current and history rows for each rule, then produces one merged row per pair.
            // Each merged row gets the shared operation controllers and its CanWriteBack flag for
            // the current operation.
            AED<WRule<Id>> aedWriteBackRows = this.SyncArticulationRow(aed);
            dctSrcRowsCount = new Dictionary<string, SourceRowWriteTimes>();
            List<WRule<Id>> lstRet = new List<WRule<Id>>();
            List<WRule<Id>> lstAddRow = new List<WRule<Id>>();
            List<WRule<Id>> lstEditRow = new List<WRule<Id>>();
            List<WRule<Id>> lstDelRow = new List<WRule<Id>>();
            Dictionary<WriteBackOpType, WriteBackOperationController<Id>> operationControllers = this.GetOperationControllers();
            foreach (var item in aedWriteBackRows.AddList)
            {
                // Added rows merge with no history. Deleted rows merge with no current row and
                // keep the target data entity. Edited rows merge current with history.
                WRule<Id> tempWriteBack = WRule<Id>.MergeHistoryRow(item, null);
                tempWriteBack.DctOperationControllers = operationControllers;
                // CanWriteBack must be decided before RecordSourceRowsCount, which ignores rows
                // that cannot write back.
                tempWriteBack.CheckCanWriteBack(this.CurrWriteBackOpType);
                lstAddRow.Add(tempWriteBack);
                this.RecordSourceRowsCount(ref dctSrcRowsCount, tempWriteBack);
                _logHelper.AddWBRowInfo(item.Id, item.Row, WBMsgType.canWriteBack, tempWriteBack.CanWriteBack);//存反写行信息, 用于日志
            }
            foreach (var item in aedWriteBackRows.DeleteList)
            {
                WRule<Id> tempWriteBack = WRule<Id>.MergeHistoryRow(null, item);
                tempWriteBack.TargetDataEntity = item.TargetDataEntity;
                tempWriteBack.DctOperationControllers = operationControllers;
                tempWriteBack.CheckCanWriteBack(this.CurrWriteBackOpType);
                lstDelRow.Add(tempWriteBack);
                this.RecordSourceRowsCount(ref dctSrcRowsCount, tempWriteBack);
                _logHelper.AddWBRowInfo(item.Id, item.Row, WBMsgType.canWriteBack, tempWriteBack.CanWriteBack);//存反写行信息, 用于日志
            }

            foreach (var item in aedWriteBackRows.EditList)
            {
                WRule<Id> tWriteBack = WRule<Id>.MergeHistoryRow(item.Item1, item.Item2);
                tWriteBack.DctOperationControllers = operationControllers;
                tWriteBack.CheckCanWriteBack(this.CurrWriteBackOpType);
                lstEditRow.Add(tWriteBack);
                this.RecordSourceRowsCount(ref dctSrcRowsCount, tWriteBack);
                _logHelper.AddWBRowInfo(tWriteBack.Id, tWriteBack.Row, WBMsgType.canWriteBack, tWriteBack.CanWriteBack);//存反写行信息, 用于日志
            }
            // Deleted rows come first, then edited rows, then added rows. This is the order in
            // which SplitByRule fills each rule's list.
            lstRet.AddRange(lstDelRow);
            lstRet.AddRange(lstEditRow);
            lstRet.AddRange(lstAddRow);
            return lstRet;
        }

        /// <summary>
        /// 记录反写关键行的当前最大反写次数
        /// </summary>
        /// <param name="dctSrcRowsCount"></param>
        /// <param name="writebackrow"></param>
        private void RecordSourceRowsCount(ref Dictionary<string, SourceRowWriteTimes> dctSrcRowsCount, WRule<Id> writebackrow)
        {
            // Rows that cannot write back, rows whose rule is not loaded, and rules with a blank
            // group are not counted.
            if (!writebackrow.CanWriteBack)
            {
                return;
            }
            WriteBackRuleElement rule = null;
            if (!this._dctWriteBackRules.TryGetValue(writebackrow.Id, out rule))
            {
                return;
            }
            if (string.IsNullOrWhiteSpace(rule.RuleGroup))
            {
                return;
            }
            // Every current and every history source row of the row adds the rule's group under
            // its CId, so a source row present on both sides is added twice.
            foreach (var item in writebackrow.CurrSourceRows)
            {
                string cId = item.SId.CId;
                SourceRowWriteTimes srcTimes = null;
                if (!dctSrcRowsCount.TryGetValue(cId, out srcTimes))
                {
                    srcTimes = new SourceRowWriteTimes(cId);
                }
                srcTimes.Add(rule.RuleGroup);
                dctSrcRowsCount[cId] = srcTimes;
            }
            foreach (var item in writebackrow.HistorySourceRows)
            {
                string cId = item.SId.CId;
                SourceRowWriteTimes srcTimes = null;
                if (!dctSrcRowsCount.TryGetValue(cId, out srcTimes))
                {
                    srcTimes = new SourceRowWriteTimes(cId);
                }
                srcTimes.Add(rule.RuleGroup);
                dctSrcRowsCount[cId] = srcTimes;
            }
        }

        /// <summary>
        /// 按反写规则分组，执行组内的反写
        /// </summary>
        /// <param name="writeBackRows"></param>
        /// <returns></returns>
        private Dictionary<string, List<WRule<Id>>> SplitByRule(List<WRule<Id>> writeBackRows, Dictionary<string, SourceRowWriteTimes> sourceRowWriteTimes)
        {
            // Groups rows by rule Id, keeping the merged order within each group. WriteTimes is
            // set only when the row has an SId, its CId has a count entry and the rule is loaded.
            Dictionary<string, List<WRule<Id>>> dctRet = new Dictionary<string, List<WRule<Id>>>();
            foreach (var item in writeBackRows)
            {
                string ruleId = item.Id;
                List<WRule<Id>> lstWriteBackRow = null;
                if (!dctRet.TryGetValue(ruleId, out lstWriteBackRow))
                {
                    lstWriteBackRow = new List<WRule<Id>>();
                    dctRet[ruleId] = lstWriteBackRow;
                }
                lstWriteBackRow.Add(item);
                SourceRowWriteTimes srcRowsTimes = null;
                if (item.SId != null && sourceRowWriteTimes.TryGetValue(item.SId.CId, out srcRowsTimes))
                {
                    WriteBackRuleElement rule = null;
                    if (_dctWriteBackRules.TryGetValue(ruleId, out rule))
                    {
                        item.WriteTimes = srcRowsTimes.WriteTimes(rule.RuleGroup);
                    }
                }
            }
            return dctRet;
        }


        /// <summary>
        /// 交叉合并历史数据和当前表格数据
        /// </summary>
        /// <param name="currentRows"></param>
        /// <param name="snapshotRows"></param>
        /// <param name="r"></param>
        private static void SyncWriteBackRow(WRules<Id> currentRows, WRules<Id> snapshotRows, AED<WRule<Id>> r)
        {
            // Pairs rows by the key "Id,Op,WT". Within one side, a later row with the same key
            // replaces the earlier one. Matched pairs go to EditList as (current, snapshot),
            // current-only rows to AddList with RuleStatus 1, and snapshot-only rows to
            // DeleteList.
            Dictionary<string, WRule<Id>> dctSnapshot = new Dictionary<string, WRule<Id>>();
            Dictionary<string, WRule<Id>> dctNowRows = new Dictionary<string, WRule<Id>>();
            foreach (var item in currentRows)
            {
                string sKey = string.Format("{0},{1},{2}", item.Id, item.Op, item.WT);
                dctSnapshot[sKey] = item;
            }
            foreach (var item in snapshotRows)
            {
                string sKey = string.Format("{0},{1},{2}", item.Id, item.Op, item.WT);
                dctNowRows[sKey] = item;
            }
            foreach (var item in dctSnapshot)
            {
                string key = item.Key;
                WRule<Id> row = item.Value;
                if (dctNowRows.ContainsKey(key))
                {
                    r.EditList.Add(new Tuple<WRule<Id>, WRule<Id>>(row, dctNowRows[key]));
                    dctNowRows.Remove(key);
                }
                else
                {
                    r.AddList.Add(row);
                    row.RuleStatus = 1;
                }
            }
            foreach (var item in dctNowRows)
            {
                WRule<Id> row = item.Value;
                r.DeleteList.Add(row);
            }
        }

        private string LoadEntityTableNumber(WriteBackRuleElement ruleElement, ref bool isHeadEntity)
        {
            // Resolves the physical table of the rule's source commit field. A missing field
            // throws a validation exception naming the rule, the field and the source form.
            var sourceBusInfo = this.LoadFormMetadata(ruleElement.SourceFormId).BusinessInfo;
            Field sourceFld = sourceBusInfo.GetField(ruleElement.SourceCommitFieldKey);
            if (sourceFld == null)
            {
                throw new KDExceptionValidate("", ResManager.LoadKDString("上游单据反写字段不存在", "002002030007672", SubSystemType.BASE),
                    string.Format(Kingdee.BOS.Resource.ResManager.LoadKDString("反写规则[{0}]上配置的反写字段[{1}]在[{2}]上不存在！", "002002030007675", SubSystemType.BASE),
                    ruleElement.Name.ToString(),
                    ruleElement.SourceCommitFieldKey,
                    sourceBusInfo.GetForm().Name.ToString()));
            }
            Entity entity = sourceFld.Entity;
            string entityKey = entity.Key;
            // Fields on a sub-header entity look up the table under "FBillHead". Fields on a
            // header or sub-header entity both set isHeadEntity.
            if (entity is SubHeadEntity)  //某业务对象序时簿可能没有单据体，单据头也认为是单据体，用FBillHead代替FHeadEntity
            {
                entityKey = "FBillHead";
            }
            if (entity is HeadEntity || entity is SubHeadEntity)
            {
                isHeadEntity = true;
            }
            BusinessFlowMetadataService meataService = new BusinessFlowMetadataService();
            TableDefine define = meataService.LoadTableDefine(Context, ruleElement.SourceFormId, entityKey);
            //记录节点内表的ID，用于日志
            _logHelper.AddWBRuleInfo(ruleElement.Id, WBMsgType.sFieldName, sourceFld.Name);
            return define.TableNumber;
        }

        private string LoadRouteNodeFormId(string tableNumber)
        {
            // Returns an empty string for an unknown table. Callers compare that against form ids,
            // so an unknown table never matches a non-empty form id.
            BusinessFlowMetadataReader mataReader = new BusinessFlowMetadataReader(Context);
            var define = mataReader.GetTableDefine(tableNumber);
            if (define == null)
            {
                return string.Empty;
            }
            return define.FormId;
        }

        private FormMetadata LoadFormMetadata(string formId)
        {
            // Loads the metadata on every call with no caching here. DoWriteBackEachRule and
            // LoadEntityTableNumber each trigger a load.
            IMetaDataService dataService = new MetaDataService();
            return dataService.Load(Context, formId, true) as FormMetadata;
        }

        /// <summary>
        /// Built lazily by GetOperationControllers and kept for the life of this instance.
        /// </summary>
        private Dictionary<WriteBackOpType, WriteBackOperationController<Id>> _operationControllers { set; get; }

        /// <summary>
        /// Created once per instance. Close maps to CancelController and UnClose to
        /// UnCancelController. Option is copied onto each controller only when the dictionary is
        /// first built.
        /// </summary>
        private Dictionary<WriteBackOpType, WriteBackOperationController<Id>> GetOperationControllers()
        {
            if (_operationControllers == null)
            {
                _operationControllers = new Dictionary<WriteBackOpType, WriteBackOperationController<Id>>();
                _operationControllers.Add(WriteBackOpType.Save, new SaveController<Id>());
                _operationControllers.Add(WriteBackOpType.Delete, new DeleteController<Id>());
                _operationControllers.Add(WriteBackOpType.Audit, new AuditController<Id>());
                _operationControllers.Add(WriteBackOpType.UnAudit, new UnAuditController<Id>());
                _operationControllers.Add(WriteBackOpType.Close, new CancelController<Id>());
                _operationControllers.Add(WriteBackOpType.UnClose, new UnCancelController<Id>());
                foreach (var item in _operationControllers)
                {
                    item.Value.Option = Option;
                }
            }
            return _operationControllers;
        }

        /// <summary>
        /// 执行单条规则的反写
        /// </summary>
        /// <param name="rule">key:规则ID; value:与规则匹配的反写关键行</param>
        /// <param name="engineContext"></param>
        private void DoWriteBackEachRule(KeyValuePair<string, List<WRule<Id>>> rule, WriteBackEngineContext engineContext)
        {
            // Validates the rule, lets plug-ins cancel it, then runs a fresh WriteBackEngine on
            // the shared context. An unknown rule Id throws before anything runs.
            string ruleId = rule.Key;
            WriteBackRuleElement writeBackRule = null;
            if (_dctWriteBackRules.TryGetValue(ruleId, out writeBackRule))
            {
                engineContext.Rule = writeBackRule;
                engineContext.SourceBusinessInfo = this.LoadFormMetadata(engineContext.Rule.SourceFormId).BusinessInfo;
                var sourceField = engineContext.SourceBusinessInfo.GetField(writeBackRule.SourceCommitFieldKey);
                // Checked only when the source commit field is a lot field and at least one row
                // can write back. The formula itself must name a target lot field, and both lot
                // fields must use InputRecord or both must use another input mode.
                if (sourceField is LotField)//加了批号字段特殊处理判断
                {
                    if (rule.Value.Any(x => x.CanWriteBack))
                    {
                        bool valid = false;
                        var targetExp = writeBackRule.Formula;
                        var singleField = TargetBusinessInfo.GetField(targetExp);//来源是普通的单值批号
                        if (singleField is LotField)
                        {
                            valid = true;
                            Enum_InputModel sourceSingleInputModel = (sourceField as LotField).InputModel;
                            Enum_InputModel targetSingleInputModel = (singleField as LotField).InputModel;
                            if ((sourceSingleInputModel == Enum_InputModel.InputRecord && targetSingleInputModel != Enum_InputModel.InputRecord) || (sourceSingleInputModel != Enum_InputModel.InputRecord && targetSingleInputModel == Enum_InputModel.InputRecord))
                            {
                                valid = false;//源与目标的不能出现“录入单据一个，录入批号直接录入一个”的方式反写
                            }
                        }
                        if (!valid)//不通过则报错“名称为XXX的反写规则配置不正确，批号字段只能使用相同模式的批号字段反写”
                        {
                            string strMessage = string.Format(ResManager.LoadKDString("名称为{0}的反写规则配置不正确，批号字段只能使用相同模式的批号字段反写。", "002002030033366", SubSystemType.BASE), ObjectUtils.Object2String(writeBackRule.Name));
                            throw new KDBusinessException("BF_LotField_Valid", strMessage);
                        }

                    }
                }
            }
            else
            {
                //找不到反写规则, 说明规则被删(不常见情况), 抛出异常提示管理员
                throw new KDBusinessException("bf", string.Format(ResManager.LoadKDString("内码为“{0}”的反写规则不存在，或已被删除。", "002002030027520", SubSystemType.BASE), ruleId));
            }
            // Rows are assigned only after validation, so a rejected rule never reaches the
            // engine.
            engineContext.WriteBackRows = rule.Value;
            bool isCancelNetCtrl = false;
            // BeforeWriteBack can skip this rule entirely or switch off network control for its
            // engine.
            if (EventsProxy != null)
            {
                var eventArgs = new BeforeWriteBackEventArgs()
                {
                    SourceBusinessInfo = engineContext.SourceBusinessInfo,
                    Rule = engineContext.Rule,
                };
                EventsProxy.FireBeforeWriteBack(eventArgs);
                if (eventArgs.Cancel)
                    return;
                isCancelNetCtrl = eventArgs.IsCancelNetworkCtrl;
            }
            // A new engine is made per rule; network-control request parameters come from this
            // tracker.
            WriteBackEngine engine = new WriteBackEngine(engineContext);
            engine.IsCancelNetworkCtrl = isCancelNetCtrl;
            engine.BFNetworkCtrlRequest = this.BFNetworkCtrlRequest;//传递请求参数.
            try
            {
                engine.Do();
            }
            catch
            {
                throw;
            }
            finally
            {
                // Engine results are collected even when the engine throws, so the commit in
                // DoWriteBack's finally block includes them.
                if (engine.NetWorkCtrlResults != null)
                {
                    this.NetWorkCtrlResults.AddRange(engine.NetWorkCtrlResults);
                }
            }
        }

        private bool DoCommitNetworkCtrl()
        {
            // Commits under a suppressed transaction, so the network-control commit happens
            // outside any ambient transaction. The list is cleared afterwards. The return value
            // reports the service result and is true when there was nothing to commit.
            if (this.NetWorkCtrlResults != null)
            {
                using (KDTransactionScope scope = new KDTransactionScope(System.Transactions.TransactionScopeOption.Suppress))
                {
                    NetworkCtrlService service = new NetworkCtrlService();
                    bool isSucceed = service.BatchCommitNetCtrl(this.Context, this.NetWorkCtrlResults);//网控取消提交，不放在WriteBackEngine里面
                    scope.Complete();
                    this.NetWorkCtrlResults = null;
                    return isSucceed;
                }
            }
            return true;
        }

        private List<string> GetHisWBRuleIds(AED<Row<Id>> aed)
        {
            // Distinct rule ids taken from the history side of edited rows and from deleted rows.
            List<string> lstRet = new List<string>();
            foreach (var item in aed.EditList)
            {
                foreach (var tItem in item.Item2.WRules)
                {
                    if (!lstRet.Contains(tItem.Id))
                        lstRet.Add(tItem.Id);
                }
            }

            foreach (var item in aed.DeleteList)
            {
                foreach (var tItem in item.WRules)
                {
                    if (!lstRet.Contains(tItem.Id))
                        lstRet.Add(tItem.Id);
                }
            }
            return lstRet;
        }

        /// <summary>
        /// 获取用到的物理表的全路径
        /// </summary>
        /// <param name="parentNode"></param>
        /// <param name="lstTableName"></param>
        private void GetRouteTableName(RouteTreeNode parentNode, List<string> lstTableName)
        {
            // Collects the node's table, then recurses into its children. A node whose table is
            // already listed is not descended into.
            if (!lstTableName.Contains(parentNode.Id.Tbl))
            {
                lstTableName.Add(parentNode.Id.Tbl);
                foreach (var item in parentNode.ChildNodes)
                {
                    GetRouteTableName(item, lstTableName);
                }
            }
        }
        private void InitWBLog(Sheets<Id> sheets)
        {
            // An empty or null sheets argument falls back to SnapshotHis, so the log is always
            // initialised from some set of sheets.
            Sheets<Id> t = sheets;
            if (t == null || t.Count == 0)
                t = SnapshotHis;
            _logHelper.Init(Context, CurrWriteBackOpType, t);
        }
        
        /// <summary>
        /// 描述反写规则
        /// </summary>
        private class RuleMapping
        {
            /// <summary>
            /// The compiled rule that all other members of this mapping are derived from.
            /// </summary>
            public WriteBackRuleElement Rule { get; set; }

            /// 反写规则是否被审核时触发
            public bool RunByAuditStatus { get; set; }
            /// 核心公式表达式的行参数类，包含运行时所需的参数
            public DynamicRowModel RowModel { get; set; }
            /// 表达式行参数类
            public VerifyExpressionParameter ConditionVerifyParameter { get; set; }

            /// <summary>
            /// Bound to the link-entity or parent row model depending on UseLinkEntity.
            /// FillWriteBackRowAmount sets ActiveRow on it before each evaluation, so the same
            /// instance is reused and mutated per row.
            /// </summary>
            public VerifyExpressionParameter FormulaVerifyParameter { get; set; }

            /// <summary>
            /// 核心计算公式对应字段的属性, 当计算公式是简单的，只有一个字段相关时存在
            /// 字段类相关的属性被封装到字段类内部了，不会出现性能问题
            /// </summary>
            public DynamicProperty FormulaFieldProperty { get; set; }

            /// <summary>
            /// 反写规则中的公式中涉及到的字段精度映射，如果实体相同，可以快速取得精度
            /// </summary>
            public Dictionary<string, FieldScaleMapping> FieldScaleMapping { get; set; }

        }

        /// <summary>
        /// 精度映射
        /// </summary>
        private class FieldScaleMapping
        {
            /// <summary>
            /// 对应的数字类型字段
            /// </summary>
            public DecimalField Field { get; set; }

            /// <summary>
            /// 精度字段或者物料字段
            /// </summary>
            public BaseDataField ControlField { get; set; }

            /// <summary>
            /// 物料字段和数值类型字段在同一个实体内部，可以根据当前行得到精度
            /// </summary>
            public bool InSampleEntity { get; set; }

            /// <summary>
            /// 精度在基本信息的字段的KEY
            /// </summary>
            public string ScaleFieldKey { get; set; }
            /// <summary>
            /// 精度字段的属性名
            /// </summary>
            public string ScalePropName { get; set; }
            /// <summary>
            /// 精度的属性字段
            /// </summary>
            public DynamicProperty ScaleProperty { get; set; }
            /// <summary>
            /// 对应取整方式在基本信息的字段的KEY
            /// </summary>
            public string RoundPropName { get; set; }
            /// <summary>
            /// 取整方式的属性
            /// </summary>
            public DynamicProperty RoundProperty { get; set; }

        }
    }
}
