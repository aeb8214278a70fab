/*
 * Records how the rows of a bill link to rows of source bills, and passes those records to a
 * write-back tracker when a bill is drafted, saved, deleted, audited, unaudited, cancelled or
 * restored. For each link entity of the form, it builds a new tracker and plugin proxy and lets
 * the plugins cancel tracking. It then turns every bill into a sheet whose rows pair a target
 * entry row with its source row and carry per-field source amounts, and calls the tracker method
 * that matches the operation. PreparePropertys should run first, because it widens the loaded
 * field list and loads the write-back rules that later trackers receive. Table numbers, field maps
 * and first-save flags are cached on the instance and kept across calls.
 */
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core.BusinessFlow;
using Kingdee.BOS.Core.BusinessFlow.DistributeLogic;
using Kingdee.BOS.Core.BusinessFlow.PlugIn;
using Kingdee.BOS.Core.BusinessFlow.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ConvertElement;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.NetworkCtrl;
using Kingdee.BOS.Core.Util;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.Drivers;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.BusinessEntity.BusinessFlow;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Resource;
using Kingdee.BOS.App.Core;
using Kingdee.BOS.App.Core.Convertible;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.App.Core.Attachment;

namespace Kingdee.BOS.App.Core.BusinessFlow
{
    /// <summary>
    /// 单据关联跟踪申请模式
    /// 在单据暂存/保存/删除/审核/反审核/作废/反作废时生成关联跟踪记录并执行回写规则
    /// 该类为内部类
    /// </summary>
    internal class BusinessFlowTrackerApply
    {
        /// <summary>
        /// Replaced by CreatePlugInProxy on every CreateBusinessFlowTracker call.
        /// PlugInCancelTrackBusinessFlow and the row event in CreateArticulationEntityRow therefore
        /// always fire on the plugins of the link entity created last.
        /// </summary>
        private BusinessFlowServicePlugInProxy _eventsProxy;

        /// <summary>
        /// Cache from a source table name found in link data to its table number, filled by
        /// GetTableDefineNumber; the comparer set in the constructor makes lookups ignore case.
        /// </summary>
        private Dictionary<string, string> _dicTableNumber;

        /// <summary>
        /// Stays null until LoadRefrenceWriteBackRules runs, which PreparePropertys triggers; each
        /// tracker receives whatever this field holds at the moment it is created.
        /// </summary>
        private List<WriteBackRuleElement> _writeBackRules;

        /// <summary>
        /// 操作上下文
        /// </summary>
        public Context Context { get; private set; }

        /// <summary>
        /// 预关联上下文
        /// </summary>
        public ReserveContext ReserveContext { get; private set; }

        /// <summary>
        /// 目标单据的数据包信息
        /// </summary>
        public BusinessInfo BusinessInfo { get; private set; }

        /// <summary>
        /// 二开插件中可以在option中加入某些参数进行修改或判断
        /// </summary>
        public OperateOption OperateOption { get; private set; }

        /// <summary>
        /// 网控变更相关的操作结果
        /// </summary>
        public List<NetworkCtrlResult> NetWorkCtrlResults { get; set; }
        /// <summary>
        /// Passed unchanged to every tracker built by CreateBusinessFlowTracker.
        /// </summary>
        public BFNetworkCtrlRequest BFNetworkCtrlRequest { get; set; }

        /// <summary>
        /// First-save flag per sheet. It is written in CreateArticulationSheet before any row is
        /// built and read in CreateArticulationRow to mark rows as inserts; entries are never
        /// removed.
        /// </summary>
        private Dictionary<Sheet<Kingdee.BOS.BusinessEntity.BusinessFlow.Id>, bool> _dctFirstSaveFlags = new Dictionary<Sheet<Kingdee.BOS.BusinessEntity.BusinessFlow.Id>, bool>();

        /// <summary>
        /// BOS-标记生成下游单据后是否要进行反审核或释放预关联操作（用于拆单工作流反审核源单执行）
        /// </summary>
        public bool IsReleaseAfterOperation { get; set; }

        /// <summary>
        /// 剩余量
        /// </summary>
        private Dictionary<string, decimal> dicLeavingAmount = new Dictionary<string, decimal>();

        /// <summary>
        /// 缓存表名对应的业务流跟踪表Id
        /// </summary>
        private Dictionary<string, int> dicTable = new Dictionary<string, int>();

        /// <summary>
        /// 回写单据的关系数据
        /// </summary>
        private Dictionary<string, List<Tuple<Field, string>>> _dctWBFieldMaps = new Dictionary<string, List<Tuple<Field, string>>>();

        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="ctx">操作上下文</param>
        /// <param name="info">数据包</param>
        /// <param name="formOption">单据操作缓存上下文</param>
        public BusinessFlowTrackerApply(Context ctx, BusinessInfo info, OperateOption formOption)
        {
            Context = ctx;
            BusinessInfo = info;
            // Built from the same option object stored below, and this one instance is shared by
            // every tracker this class creates.
            ReserveContext = new ReserveContext(formOption);
            OperateOption = formOption;
            NetWorkCtrlResults = new List<NetworkCtrlResult>();
            IsReleaseAfterOperation = false;
            // Case-insensitive, so link data that names the same source table in different letter
            // case reuses one lookup.
            _dicTableNumber = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 准备属性
        /// 获取需要进行关联跟踪的所有属性列表
        /// </summary>

        /// <param name="operation">当前操作的数据包</param>
        /// <param name="fieldKeys">需要查询的属性键值列表</param>
        public void PreparePropertys(FormOperation operation, List<string> fieldKeys)
        {
            // A form without link entities has no tracking data, so the caller's field list is
            // left as given.
            Form form = BusinessInfo.GetForm();
            if (form.LinkSet == null || form.LinkSet.LinkEntitys == null || form.LinkSet.LinkEntitys.Count == 0)
            {
                return;
            }

            // The status field is requested because Delete calls IsDraftBill, which returns false
            // when the status property is missing from the loaded object.
            BillStatusField statusField = BusinessInfo.GetBillStatusField();
            if (statusField != null && !fieldKeys.Contains(statusField.Key))
            {
                fieldKeys.Add(statusField.Key);
            }
            IEnumerable<Field> orgFields = BusinessInfo.GetFieldList().Where((Field p) => p is OrgField);
            foreach (Field orgField in orgFields)
            {
                if (!fieldKeys.Contains(orgField.Key))
                {
                    fieldKeys.Add(orgField.Key);
                }
            }
            // For each link entity, AddEntity adds the first field of its parent entity and of
            // every sub-entry ancestor. The source bill type key, source bill number key,
            // write-back fields and every field of the link entity itself follow.
            foreach (LinkEntity linkEntity in form.LinkSet.LinkEntitys)
            {
                // Parents that are missing or have no fields are skipped, since AddEntity reads
                // Fields[0].
                Entity entity = BusinessInfo.GetEntity(linkEntity.ParentEntityKey);
                if (entity == null || entity.Fields.Count == 0)
                {
                    continue;
                }
                AddEntity(fieldKeys, entity);
                if (!string.IsNullOrWhiteSpace(linkEntity.SrcBillTypeKey))
                {
                    AddFieldKey(fieldKeys, linkEntity.SrcBillTypeKey);
                }
                if (!string.IsNullOrWhiteSpace(linkEntity.SrcBillNoKey))
                {
                    AddFieldKey(fieldKeys, linkEntity.SrcBillNoKey);
                }
                if (linkEntity.WriteBackFieldKeys != null && linkEntity.WriteBackFieldKeys.Count > 0)
                {
                    foreach (string writeBackFieldKey in linkEntity.WriteBackFieldKeys)
                    {
                        AddFieldKey(fieldKeys, writeBackFieldKey);
                    }
                }
                Entity linkBusinessEntity = BusinessInfo.GetEntity(linkEntity.Key);
                foreach (Field field in linkBusinessEntity.Fields)
                {
                    fieldKeys.Add(field.Key);
                }
            }
            // 添加回写规则条件与公式中用到的字段
            List<WriteBackRuleElement> atRule = LoadRefrenceWriteBackRules();
            // Each rule's condition and formula variables are added too. A rule whose cached key
            // list is still null is parsed by AddFormulaKeys, which stores the variables on the
            // rule, so later calls reuse the stored keys.
            foreach (WriteBackRuleElement rule in atRule)
            {
                if (rule.ConditionFieldKeys == null)
                {
                    AddFormulaKeys(fieldKeys, rule.Condition, rule, false);
                }
                else
                {
                    // 添加公式变量
                    foreach (string conditionFieldKey in rule.ConditionFieldKeys)
                    {
                        AddFieldKey(fieldKeys, conditionFieldKey);
                    }
                }
                if (rule.FormulaFieldKeys == null)
                {
                    AddFormulaKeys(fieldKeys, rule.Formula, rule, true);
                }
                else
                {
                    // 添加公式变量
                    foreach (string formulaFieldKey in rule.FormulaFieldKeys)
                    {
                        AddFieldKey(fieldKeys, formulaFieldKey);
                    }
                }
            }
        }

        /// <summary>
        /// 添加公式中对应的属性键值
        /// </summary>
        /// <param name="fieldKeys"></param>
        /// <param name="formula"></param>
        /// <param name="rule"></param>
        /// <param name="bFormula"></param>
        private void AddFormulaKeys(List<string> fieldKeys, string formula, WriteBackRuleElement rule, bool bFormula)
        {
            // A blank expression adds nothing and leaves the rule's key list null, so it is
            // checked again on the next call.
            if (string.IsNullOrWhiteSpace(formula))
            {
                return;
            }
            // Variable names come from the expression parser, using the rule-specific hint from
            // BFUtils. Each name then goes through AddFieldKey, which drops names that are not
            // fields of this form.
            string[] vars = CalcExprParser.GetExprVariables(formula, BFUtils.GetExprssionTip(rule));
            // 用于缓存当前公式下的属性列表
            if (bFormula)
            {
                rule.FormulaFieldKeys = vars.ToList();
            }
            else
            {
                rule.ConditionFieldKeys = vars.ToList();
            }
            foreach (string key in vars)
            {
                AddFieldKey(fieldKeys, key);
            }
        }

        /// <summary>
        /// 添加字段，同时添加其控制字段
        /// </summary>
        /// <param name="fieldKeys">属性键值列表</param>
        /// <param name="fieldKey">当前属性键值</param>
        private void AddFieldKey(List<string> fieldKeys, string fieldKey)
        {
            // Only the text before the first dot is looked up; a key without a dot is used whole.
            // Keys that do not resolve to a field of BusinessInfo are ignored, and a resolved
            // field's control field is added along with it.
            string[] entityFieldKey = fieldKey.Split('.'); // 处理带表别名的引用
            Field billField = BusinessInfo.GetField(entityFieldKey[0]);
            if (billField != null)
            {
                if (!fieldKeys.Contains(billField.Key))
                {
                    fieldKeys.Add(billField.Key);
                }
                if (billField.ControlField != null && !fieldKeys.Contains(billField.ControlFieldKey))
                {
                    fieldKeys.Add(billField.ControlField.Key);
                }
            }
        }

        /// <summary>
        /// 单据关联跟踪暂存处理
        /// </summary>
        /// <param name="dataObject"></param>
        public void Draft(DynamicObject dataObject)
        {
            // The single-object overloads below wrap the object in a one-element array and call
            // the batch versions.
            Draft(new[] { dataObject });
        }

        /// <summary>
        /// 单据关联跟踪保存处理
        /// </summary>
        /// <param name="dataObject"></param>
        public void Save(DynamicObject dataObject)
        {
            Save(new[] { dataObject });
        }

        /// <summary>
        /// 单据关联跟踪删除处理
        /// </summary>
        /// <param name="dataObject"></param>
        public void Delete(DynamicObject dataObject)
        {
            Delete(new[] { dataObject });
        }

        /// <summary>
        /// 审核时操作
        /// </summary>
        public void Audit(DynamicObject dataObject)
        {
            Audit(new[] { dataObject });
        }

        /// <summary>
        /// 反审核时操作
        /// </summary>
        /// <param name="dataObject"></param>
        public void UnAudit(DynamicObject dataObject)
        {
            UnAudit(new[] { dataObject });
        }

        /// <summary>
        /// 作废时操作
        /// </summary>
        public void Cancel(DynamicObject dataObject)
        {
            Cancel(new[] { dataObject });
        }

        /// <summary>
        /// 反作废时操作
        /// </summary>
        public void UnCancel(DynamicObject dataObject)
        {
            UnCancel(new[] { dataObject });
        }

        /// <summary>
        /// 单据关联跟踪保存处理
        /// </summary>
        /// <param name="dataObjects"></param>
        /// <param name="operationNumber">操作编码</param>
        public void Save(DynamicObject[] dataObjects, string operationNumber = "Save")
        {
            // With no link entities there is nothing to track, and the attachment step at the end
            // is skipped as well.
            Form form = BusinessInfo.GetForm();
            if (form.LinkSet == null || form.LinkSet.LinkEntitys == null || form.LinkSet.LinkEntitys.Count == 0)
            {
                return;
            }
            Dictionary<string, bool> optionFirstSaveFlags;
            // The "FirstSaveFlag" option variable maps "formId_billId" keys to first-save flags.
            // When the variable is absent, every bill counts as not first-saved and its rows keep
            // their default status.
            if (!OperateOption.TryGetVariableValue("FirstSaveFlag", out optionFirstSaveFlags))
            {
                optionFirstSaveFlags = new Dictionary<string, bool>();
            }
            foreach (LinkEntity linkEntity in form.LinkSet.LinkEntitys)
            {
                // Creating the tracker also rebuilds _eventsProxy, so the cancel check right after
                // it asks this link entity's plugins.
                var tracker = CreateBusinessFlowTracker(linkEntity, dataObjects, operationNumber);
                // 插件可取消关联跟踪处理
                if (PlugInCancelTrackBusinessFlow())
                {
                    continue;
                }
                Sheets<Kingdee.BOS.BusinessEntity.BusinessFlow.Id> sheets = new Sheets<Kingdee.BOS.BusinessEntity.BusinessFlow.Id>();
                // 按单据逐个生成关联跟踪快照
                foreach (DynamicObject dataObject in dataObjects)
                {
                    Sheet<Kingdee.BOS.BusinessEntity.BusinessFlow.Id> sheet = CreateArticulationSheet(tracker, linkEntity, dataObject, optionFirstSaveFlags);
                    // A bill not loaded from the database and having no link rows gets no sheet,
                    // while a bill from the database always gets one, even an empty one. The Id is
                    // built from form, link entity and bill Id, so the duplicate check only drops
                    // a bill that appears twice in the array.
                    if (dataObject.DataEntityState.FromDatabase || sheet.Rows.Count !=0)
                    {
                        // 快照Id重复的不再添加
                        if (!sheets.Any(x => x.Id.EqualsIgnoreCase(sheet.Id)))
                        {
                            sheets.Add(sheet);
                        }
                    }
                }

                // Called once per link entity that plugins did not cancel, even when sheets is
                // empty.
                tracker.Save(sheets);
            }
            // Runs once per call, after every link entity has been handled.
            AttachmentHandler(dataObjects);
        }

        /// <summary>
        /// 单据关联跟踪暂存处理
        /// </summary>
        /// <param name="dataObjects"></param>
        public void Draft(DynamicObject[] dataObjects)
        {
            // Unlike Save, Draft never reads first-save flags, so rows get no Insert status, and
            // every bill gets a sheet whether or not it has link rows.
            Form form = BusinessInfo.GetForm();
            if (form.LinkSet == null || form.LinkSet.LinkEntitys == null || form.LinkSet.LinkEntitys.Count == 0)
            {
                return;
            }
            foreach (LinkEntity linkEntity in form.LinkSet.LinkEntitys)
            {
                var tracker = CreateBusinessFlowTracker(linkEntity, dataObjects, FormOperationEnum.Draft.ToString());
                // 插件可取消关联跟踪处理
                if (PlugInCancelTrackBusinessFlow())
                {
                    continue;
                }
                Sheets<Kingdee.BOS.BusinessEntity.BusinessFlow.Id> sheets = new Sheets<Kingdee.BOS.BusinessEntity.BusinessFlow.Id>();
                foreach (DynamicObject dataObject in dataObjects)
                {
                    Sheet<Kingdee.BOS.BusinessEntity.BusinessFlow.Id> sheet = CreateArticulationSheet(tracker, linkEntity, dataObject, new Dictionary<string, bool>());
                    // 快照Id重复的不再添加
                    if (!sheets.Any(x => x.Id.EqualsIgnoreCase(sheet.Id)))
                    {
                        sheets.Add(sheet);
                    }
                }
                tracker.Draft(sheets);
            }
            AttachmentHandler(dataObjects);
        }

        /// <summary>
        /// 删除关联跟踪
        /// </summary>
        /// <param name="dataObjects"></param>
        /// <param name="operationNumber">操作编码，为Delete或Cancel</param>
        public void Delete(DynamicObject[] dataObjects, string operationNumber = "Delete")
        {
            Form form = BusinessInfo.GetForm();
            if (form.LinkSet == null || form.LinkSet.LinkEntitys == null || form.LinkSet.LinkEntitys.Count == 0)
            {
                return;
            }
            // Looked up once and passed to IsDraftBill for each bill.
            BillStatusField statusField = BusinessInfo.GetBillStatusField();
            // 逐个关联实体处理
            foreach (LinkEntity linkEntity in form.LinkSet.LinkEntitys)
            {
                string tableName = linkEntity.ParentEntityKey;
                Entity entity = BusinessInfo.GetEntity(tableName);
                // Uses the same sub-head substitution as CreateArticulationSheet, so the rows read
                // here come from the entity that Save tracks.
                if (entity is SubHeadEntity)
                {
                    entity = BusinessInfo.Entrys[0];
                    tableName = entity.Key;
                }
                var tracker = CreateBusinessFlowTracker(linkEntity, dataObjects, operationNumber);
                // 插件可取消关联跟踪处理
                if (PlugInCancelTrackBusinessFlow())
                {
                    continue;
                }
                var sheetIds = new List<string>();
                foreach (DynamicObject dataObject in dataObjects)
                {
                    var id = dataObject["Id"];
                    // The sheet Id has the form "formId,linkEntityKey,billId", as in
                    // CreateArticulationSheet. For example, form "F1", link key "L" and bill 100
                    // give "F1,L,100", so Delete addresses the sheets written by Save.
                    string sheetId = BuildSnapCId(BusinessInfo.GetForm().Id, linkEntity.Key, id);
                    sheetIds.Add(sheetId);
                    // Bills whose status is blank or "Z" are flagged in tracker.DraftBills under
                    // their sheet Id.
                    if (IsDraftBill(dataObject, statusField))
                    {
                        tracker.DraftBills[sheetId] = true;
                    }
                    var entityRows = GetDynamicObjectCollection(dataObject, entity);
                    foreach (DynamicObject entityRow in entityRows)
                    {
                        // Every current row of the bill is given to the tracker as a deleted-row
                        // snapshot, keyed by the row Id at property index 0.
                        long entityRowId = Convert.ToInt64(entityRow[0]); // “0”代表Id
                        tracker.DeleteRows[entityRowId] = entityRow; // 提供被删除行的快照
                    }
                }
                // No sheets are built here; the tracker receives only the sheet Ids and the bills.
                tracker.Delete(sheetIds.ToArray(), dataObjects);
            }
        }

        /// <summary>
        /// 单据关联跟踪审核处理
        /// </summary>
        /// <param name="dataObjects"></param>
        /// <param name="operationNumber"></param>
        public void Audit(DynamicObject[] dataObjects, string operationNumber = "Audit")
        {
            Form form = BusinessInfo.GetForm();
            if (form.LinkSet == null || form.LinkSet.LinkEntitys == null || form.LinkSet.LinkEntitys.Count == 0)
            {
                return;
            }
            // Returns the same array, so objs and dataObjects refer to the same bills.
            var objs = ReLoadDataObjects(dataObjects);
            foreach (LinkEntity linkEntity in form.LinkSet.LinkEntitys)
            {
                var tracker = CreateBusinessFlowTracker(linkEntity, dataObjects, operationNumber);
                if (PlugInCancelTrackBusinessFlow())
                {
                    continue;
                }
                Sheets<Kingdee.BOS.BusinessEntity.BusinessFlow.Id> sheets = new Sheets<Kingdee.BOS.BusinessEntity.BusinessFlow.Id>();
                foreach (DynamicObject dataObject in objs)
                {
                    // Audit builds a sheet for every bill, without a duplicate-Id check and
                    // without first-save flags.
                    Sheet<Kingdee.BOS.BusinessEntity.BusinessFlow.Id> sheet = CreateArticulationSheet(tracker, linkEntity, dataObject, new Dictionary<string, bool>());
                    sheets.Add(sheet);
                }

                tracker.Audit(sheets);
            }
        }

        /// <summary>
        /// 单据关联跟踪反审核处理
        /// </summary>
        /// <param name="dataObjects"></param>
        public void UnAudit(DynamicObject[] dataObjects)
        {
            Form form = BusinessInfo.GetForm();
            if (form.LinkSet == null || form.LinkSet.LinkEntitys == null || form.LinkSet.LinkEntitys.Count == 0)
            {
                return;
            }
            var objs = ReLoadDataObjects(dataObjects);
            foreach (LinkEntity linkEntity in form.LinkSet.LinkEntitys)
            {
                var tracker = CreateBusinessFlowTracker(linkEntity, dataObjects, FormOperationEnum.UnAudit.ToString());
                if (PlugInCancelTrackBusinessFlow())
                {
                    continue;
                }
                Sheets<Kingdee.BOS.BusinessEntity.BusinessFlow.Id> sheets = new Sheets<Kingdee.BOS.BusinessEntity.BusinessFlow.Id>();
                foreach (DynamicObject dataObject in objs)
                {
                    Sheet<Kingdee.BOS.BusinessEntity.BusinessFlow.Id> sheet = CreateArticulationSheet(tracker, linkEntity, dataObject, new Dictionary<string, bool>());
                    sheets.Add(sheet);
                }

                tracker.UnAudit(sheets);
            }
        }

        /// <summary>
        /// 单据关联跟踪作废处理
        /// </summary>
        /// <param name="dataObjects"></param>
        public void Cancel(DynamicObject[] dataObjects)
        {
            // Runs Delete's steps, but trackers and plugins see the operation number "Cancel".
            Delete(dataObjects, FormOperationEnum.Cancel.ToString());
        }

        /// <summary>
        /// 单据关联跟踪反作废处理
        /// </summary>
        /// <param name="dataObjects"></param>
        public void UnCancel(DynamicObject[] dataObjects)
        {
            // Reuses Audit's sheet building and tracker.Audit, differing only in the operation
            // number given to trackers and plugins.
            Audit(dataObjects, FormOperationEnum.UnCancel.ToString());
        }

        /// <summary>
        /// 取得用于关联跟踪的数据包
        /// </summary>
        /// <param name="dataObjects"></param>
        /// <returns></returns>
        private DynamicObject[] ReLoadDataObjects(DynamicObject[] dataObjects)
        {
            // Returns the input array unchanged.
            return dataObjects;
        }

        /// <summary>
        /// 取得单据体行上的关联实体行
        /// </summary>
        /// <param name="linkEntity"></param>
        /// <param name="entityRowData"></param>
        /// <returns></returns>
        private DynamicObjectCollection GetLinkObjs(LinkEntity linkEntity, DynamicObject entityRowData)
        {
            // Yields null when the property is not a collection; IsNoLink treats null as no link.
            DynamicObjectCollection linkObjs = entityRowData[linkEntity.Key] as DynamicObjectCollection;
            return linkObjs;
        }

        /// <summary>
        /// 创建 BusinessFlowTracker 实例
        /// </summary>
        /// <returns></returns>
        private BusinessFlowTracker<Kingdee.BOS.BusinessEntity.BusinessFlow.Id> CreateBusinessFlowTracker(LinkEntity linkEntity, DynamicObject[] dataObjects, string operationNumber)
        {
            // Each call builds a fresh tracker over its own OLE DB driver and database service.
            // The system time is read once here and stays fixed for that tracker.
            TimeService timeServ = new TimeService();
            IDbDriver dbDriver = new OLEDbDriver(this.Context);
            BusinessFlowTrackerDbService<Kingdee.BOS.BusinessEntity.BusinessFlow.Id> dbServ = new BusinessFlowTrackerDbService<Kingdee.BOS.BusinessEntity.BusinessFlow.Id>(dbDriver);
            BusinessFlowTracker<Kingdee.BOS.BusinessEntity.BusinessFlow.Id> tracker = new BusinessFlowWriteBack(dbServ);
            tracker.Context = this.Context;
            tracker.Option = this.OperateOption;
            tracker.SystemTime = timeServ.GetSystemDateTime(this.Context);
            tracker.ReserveContext = this.ReserveContext;
            tracker.TargetBusinessInfo = this.BusinessInfo;
            tracker.LinkEntity = linkEntity;
            tracker.WriteBackRules = _writeBackRules;
            tracker.DataObjects = dataObjects;
            // This is the same list reference held by the instance, so results from all trackers
            // accumulate in NetWorkCtrlResults.
            tracker.NetWorkCtrlResults = this.NetWorkCtrlResults;
            tracker.BFNetworkCtrlRequest = this.BFNetworkCtrlRequest;
            tracker.IsReleaseAfterOperation = this.IsReleaseAfterOperation;
            tracker.OperationNumber = operationNumber;
            // Must run before EventsProxy is assigned below, since it replaces _eventsProxy.
            CreatePlugInProxy(linkEntity, dataObjects, operationNumber);
            tracker.EventsProxy = _eventsProxy;

            return tracker;
        }

        /// <summary>
        /// 创建关联Sheet实例
        /// </summary>
        /// <param name="tracker"></param>
        /// <param name="linkEntity"></param>
        /// <param name="dataObject"></param>
        /// <returns></returns>
        private Sheet<Kingdee.BOS.BusinessEntity.BusinessFlow.Id> CreateArticulationSheet(BusinessFlowTracker<Kingdee.BOS.BusinessEntity.BusinessFlow.Id> tracker, LinkEntity linkEntity, DynamicObject dataObject, Dictionary<string,bool> optionFirstSaveFlags)
        {
            string billId = Convert.ToString(dataObject["Id"]);
            bool firstSaveFlags = false;
            // Key "formId_billId" with an underscore, e.g. "F1_100", matching the FirstSaveFlag
            // option's keys; bills missing from that map get false.
            string masterFormIdCid =string.Format("{0}_{1}", BusinessInfo.GetForm().Id, billId);
            if (optionFirstSaveFlags.ContainsKey(masterFormIdCid))
            {
                firstSaveFlags = optionFirstSaveFlags[masterFormIdCid];
            }
            Sheet<Kingdee.BOS.BusinessEntity.BusinessFlow.Id> sheet = new Sheet<Kingdee.BOS.BusinessEntity.BusinessFlow.Id>();
            string formId = BusinessInfo.GetForm().Id;
            // Uses commas, e.g. "F1,L,100", unlike the underscore key above, and matches the Ids
            // built in Delete.
            sheet.Id = BuildSnapCId(formId, linkEntity.Key, billId);
            _dctFirstSaveFlags[sheet] =firstSaveFlags;
            string tableName = linkEntity.ParentEntityKey;
            Entity entity = BusinessInfo.GetEntity(tableName);
            if (entity is SubHeadEntity)
            {
                entity = BusinessInfo.Entrys[0];
                tableName = entity.Key;
            }
            BusinessFlowMetadataService mdServ = new BusinessFlowMetadataService();
            // The target entity's table number becomes the first part of every row Id in this
            // sheet.
            TableDefine tableDefine = mdServ.LoadTableDefine(this.Context, formId, tableName);

            string tableNumber = tableDefine.TableNumber;

            // For a head entity, this is a one-element collection holding the bill itself.
            DynamicObjectCollection entityRows = GetDynamicObjectCollection(dataObject, entity);
            // 如果存在已删除的明细行，必须重新构造新的数据包 DataObject
            if (entityRows.DeleteRows.Count > 0)
            {
                // 快照已经删除的行
                DynamicObject deletedSnapshot = Kingdee.BOS.Orm.OrmUtils.Clone(dataObject, false, false) as DynamicObject;
                // The clone's entity collection is emptied and then filled only with clones of the
                // deleted rows.
                DynamicObjectCollection deletedEntityRows = entity.DynamicProperty.GetValue(deletedSnapshot) as DynamicObjectCollection;
                deletedEntityRows.Clear();
                foreach (DynamicObject deletedRow in entityRows.DeleteRows)
                {
                    DynamicObject clonedDeleted = Kingdee.BOS.Orm.OrmUtils.Clone(deletedRow, false, false) as DynamicObject;
                    deletedEntityRows.Add(clonedDeleted);
                    long entityRowId = Convert.ToInt64(clonedDeleted[0]); // “0”代表Id
                    // Each deleted row goes into tracker.DeleteRows under its Id at property index
                    // 0; deleted rows never become sheet rows.
                    tracker.DeleteRows[entityRowId] = clonedDeleted;
                }
            }

            BeforeCreateArticulationRowEventArgs bsArgs = new BeforeCreateArticulationRowEventArgs();
            List<Field> writeBackFields = new List<Field>();
            // Keys that are blank or do not resolve to a field of this form are dropped; the rest
            // keep the order of WriteBackFieldKeys.
            foreach (string key in linkEntity.WriteBackFieldKeys)
            {
                if (!string.IsNullOrWhiteSpace(key))
                {
                    Field field = BusinessInfo.GetField(key);
                    if (field != null)
                    {
                        writeBackFields.Add(field);
                    }
                }
            }

            // Remaining amounts are reset for each bill, so leftovers carry over only between
            // entry rows of the same bill that link to the same source row.
            dicLeavingAmount = new Dictionary<string, decimal>();
            foreach (DynamicObject entityRow in entityRows)
            {
                CreateArticulationEntityRow(sheet, entity, entityRow, linkEntity, tableNumber, bsArgs, writeBackFields);
            }
            return sheet;
        }

        /// <summary>
        /// 创建关联跟踪单据体
        /// </summary>
        /// <param name="sheet"></param>
        /// <param name="entity"></param>
        /// <param name="entityRow"></param>
        /// <param name="linkEntity"></param>
        /// <param name="entryTableNumber"></param>
        /// <param name="bsArgs"></param>
        private void CreateArticulationEntityRow(Sheet<Kingdee.BOS.BusinessEntity.BusinessFlow.Id> sheet, Entity entity, DynamicObject entityRow, LinkEntity linkEntity, string entryTableNumber, BeforeCreateArticulationRowEventArgs bsArgs, List<Field> writeBackFields)
        {
            long entityId = Convert.ToInt64(entityRow[0]); // “0”代表Id
            DynamicObjectCollection linkEntityRows = GetLinkObjs(linkEntity, entityRow);
            // One args object serves every row of the sheet, so both flags are reset before each
            // event; otherwise a plugin's choice on one row would carry over to the next.
            bsArgs.Cancel = false;
            bsArgs.Entity = entity;
            bsArgs.ActiveRow = entityRow;
            bsArgs.CancelReDistributeAmount = false;
            _eventsProxy.FireBeforeCreateArticulationRow(bsArgs);
            if (bsArgs.Cancel)
            {
                return;
            }
            // The row is skipped when its link collection is null or empty, or when the first link
            // row's SId is blank or "0".
            if (IsNoLink(linkEntityRows))
            {
                return;
            }

            // Redistribution overwrites the write-back amounts on the link rows before
            // CreateArticulationRow copies them into SAmounts.
            if (!bsArgs.CancelReDistributeAmount)
            {
                ReDistributeAmountFields(entity, entityRow, writeBackFields, linkEntityRows);
            }
            // One tracking row per link row: an entry row linked to three source rows yields three
            // rows.
            foreach (DynamicObject linkEntityRow in linkEntityRows)
            {
                CreateArticulationRow(sheet, entityRow, writeBackFields, linkEntityRow, entryTableNumber, entityId);
            }
        }

        /// <summary>
        /// 关联行的金额重新分配
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="entityRow"></param>
        /// <param name="writeBackFields"></param>
        /// <param name="linkEntityRows"></param>
        private void ReDistributeAmountFields(Entity entity, DynamicObject entityRow, List<Field> writeBackFields, DynamicObjectCollection linkEntityRows)
        {
            foreach (Field amountField in writeBackFields)
            {
                // With a single link row, the whole entry amount goes to it, e.g. entry amount 80
                // sets that link row's amount to 80 without a distributer.
                if (linkEntityRows.Count == 1)
                {
                    linkEntityRows[0][amountField.PropertyName] = amountField.DynamicProperty.GetValue(entityRow);
                }
                else
                {
                    // With several link rows, the amount is split by ReDistributeAmountField.
                    ReDistributeAmountField(entity, entityRow, amountField, linkEntityRows);
                }
            }
        }

        /// <summary>
        /// 单据字段金额重新分配
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="entityRow"></param>
        /// <param name="amountField"></param>
        /// <param name="linkEntityRows"></param>
        private void ReDistributeAmountField(Entity entity, DynamicObject entityRow, Field amountField, DynamicObjectCollection linkEntityRows)
        {
            // Becomes true when an earlier entry row of the same bill already used one of these
            // source rows for this field.
            bool bFind = false;
            decimal allSrcAmount = Convert.ToDecimal(amountField.DynamicProperty.GetValue(entityRow));
            decimal allActAmount = 0;
            IDistributeLogic distributer = new TopDownLogic();
            foreach (DynamicObject linkEntityRow in linkEntityRows)
            {
                // The property name plus "Old" holds the link row's remaining source balance. It
                // caps the row unless a remaining amount was already tracked for the key.
                decimal sourceBalanceQuantity = Convert.ToDecimal(linkEntityRow[amountField.PropertyName + "Old"]);
                // 读取本次下推的明细金额
                var actAmount = Convert.ToDecimal(linkEntityRow[amountField.PropertyName]);
                // 累计值用于匹配是否是整单下推
                allActAmount += actAmount;
                // The key joins field key, source table and source row Id, e.g. "FAmount,T1,7".
                string key = string.Format("{0},{1},{2}", amountField.Key, linkEntityRow["STableName"], linkEntityRow["SId"]);
                decimal clowestAmount;
                if (dicLeavingAmount.TryGetValue(key, out clowestAmount))
                {
                    bFind = true;
                }
                else
                {
                    clowestAmount = sourceBalanceQuantity;
                }
                // The cap is the amount left by earlier rows or, on first use, the source balance;
                // the tracked amount then drops by this row's current amount, e.g. cap 60 and
                // amount 50 leave 10.
                distributer.DistributeRows.Add(new DistributeRow
                {
                    MaxDistributeAmount = clowestAmount
                });
                // 记录剩余量，供同一源行的后续分配使用
                dicLeavingAmount[key] = clowestAmount - actAmount;
            }
            // The amount to split is the entry row's own value for this field.
            distributer.Amount = allSrcAmount;

            // 整单下推时直接按明细顺序生成来源金额，避免重新分配后未完全分配出去时得到错误的结果
            if (allSrcAmount == allActAmount && !bFind)
            {
                // When the link rows already sum to the entry amount and no source row was used
                // before, their amounts stay as they are, e.g. entry 100 with link rows 50 and 50
                // stops here.
                return;
            }
            // The distributer splits the entry amount over the rows, each capped by its
            // MaxDistributeAmount; each RealDistributeAmount is read back below.
            distributer.Distribute();
            int distIndex = 0;
            foreach (DynamicObject linkEntityRow in linkEntityRows)
            {
                // 读取本次下推的明细金额
                var actAmount = Convert.ToDecimal(linkEntityRow[amountField.PropertyName]);
                // The index lines up because both loops walk linkEntityRows in the same order in
                // which the distribute rows were added.
                decimal distAmount = distributer.DistributeRows[distIndex].RealDistributeAmount;
                string key = string.Format("{0},{1},{2}", amountField.Key, linkEntityRow["STableName"], linkEntityRow["SId"]);
                linkEntityRow[amountField.PropertyName] = distAmount;
                //累积记录 重新计算剩余量
                if (dicLeavingAmount.TryGetValue(key, out decimal getAmount))
                {
                    //上次统计差额 = 上次差额 - 本次分配 + 本次统计
                    getAmount = getAmount - distAmount + actAmount;
                    // New remaining = old remaining − distributed + original amount, floored at 0.
                    // For example, remaining 10, original 50 and distributed 60 give 0, while
                    // remaining 30, original 50 and distributed 30 give 50.
                    if (getAmount < 0)
                    {
                        getAmount = 0;//防止负数
                    }
                    dicLeavingAmount[key] = getAmount;
                }

                distIndex++;
            }
        }

        /// <summary>
        /// 创建关联跟踪快照行
        /// </summary>
        /// <param name="sheet"></param>
        /// <param name="entityRow"></param>
        /// <param name="writeBackFields"></param>
        /// <param name="linkEntityRow"></param>
        /// <param name="entityTableNumber"></param>
        /// <param name="entityId"></param>
        private void CreateArticulationRow(Sheet<Kingdee.BOS.BusinessEntity.BusinessFlow.Id> sheet, DynamicObject entityRow, List<Field> writeBackFields, DynamicObject linkEntityRow, string entityTableNumber, long entityId)
        {
            // 关联跟踪快照行
            Kingdee.BOS.BusinessEntity.BusinessFlow.Row<Kingdee.BOS.BusinessEntity.BusinessFlow.Id> row = new Kingdee.BOS.BusinessEntity.BusinessFlow.Row<Kingdee.BOS.BusinessEntity.BusinessFlow.Id>();
            // Rows of a first-saved bill are marked as inserts; all others keep the row's default
            // status.
            bool firstSaveFlags = _dctFirstSaveFlags[sheet];
            if (firstSaveFlags)
            {
                row.RowStatus = RowState.Insert;
            }
            // 目标行Id：表编码与分录Id
            row.Id = new Kingdee.BOS.BusinessEntity.BusinessFlow.Id(entityTableNumber, entityId);
            // The source table name is used as given, except for Web API clients, where
            // GetTableDefineNumber maps it to a table number.
            string sTableName = Convert.ToString(linkEntityRow["STableName"]);
            if (this.Context.ClientType == ClientType.WebApi) //WEBAPI兼容老插件
            {
                sTableName = GetTableDefineNumber(sTableName, linkEntityRow);
            }
            row.SId = new Kingdee.BOS.BusinessEntity.BusinessFlow.Id(sTableName, Convert.ToInt64(linkEntityRow["SId"]));
            row.DataEntity = entityRow;
            row.DataLinkEntity = linkEntityRow;
            // 流程Id为空或为"0"时记为空字符
            string flowId = linkEntityRow["FlowId"] as string;
            // For example, FlowId "0", null or blank gives an empty FId; any other text is kept.
            row.FId = string.IsNullOrWhiteSpace(flowId) || flowId == "0" ? string.Empty : flowId;
            row.LId = Convert.ToInt32(linkEntityRow["FlowLineId"]);
            // Runs after redistribution, so SAmounts hold the redistributed values.
            CreateSourceAmountRows(writeBackFields, linkEntityRow, row);
            sheet.Rows.Add(row);
        }

        /// <summary>
        /// 取得源表名对应的表编码，另外使用缓存
        /// </summary>
        /// <param name="sTableName">关联数据包中的源表名</param>
        /// <returns></returns>
        private string GetTableDefineNumber(string sTableName, DynamicObject linkEntityRow)
        {
            // Results are cached even when the name is kept unchanged, so each distinct name
            // reaches metadata at most once per instance.
            if (_dicTableNumber.ContainsKey(sTableName))
            {
                return _dicTableNumber[sTableName];
            }
            string tableNumber = sTableName;
            BusinessFlowMetadataService mdServ = new BusinessFlowMetadataService();
            TableDefine tableDefine = mdServ.LoadTableDefine(this.Context, sTableName);
            // A table definition with a number takes precedence; otherwise the name is kept unless
            // the link row's conversion rule yields another number.
            if (tableDefine != null && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(tableDefine.TableNumber))
            {
                tableNumber = tableDefine.TableNumber;
            }
            else
            {
                //旧插件的情况从转换规则去获取表编码
                var ruleId = ObjectUtils.Object2String(linkEntityRow["RuleId"]);
                if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(ruleId))
                {
                    ConvertService svc = new ConvertService();
                    ConvertRuleMetaData ruleMetaData =  svc.GetConvertRule(this.Context, ruleId);
                    var sourceBillKey = ruleMetaData.Rule.SourceFormId;
                    DefaultConvertPolicyElement defaultConvertPolicy = ruleMetaData.Rule.Policies.FirstOrDefault(x => x is DefaultConvertPolicyElement) as DefaultConvertPolicyElement;
                    if (defaultConvertPolicy != null)
                    {
                        // 表名则用计算的出来的表名
                        BusinessFlowMetadataReader reader = new BusinessFlowMetadataReader(this.Context);

                        // The source entry key depends on this form's first link entity: an entry
                        // or sub-entry parent uses the rule's SourceEntryKey, and any other parent
                        // uses "FBillHead".
                        LinkEntity first = this.BusinessInfo.GetForm().LinkSet.LinkEntitys[0];
                        Entity entity = BusinessInfo.GetEntity(first.ParentEntityKey);
                        string sourceEntryKey = "FBillHead";
                        if (entity is SubEntryEntity || entity is EntryEntity)
                        {
                            sourceEntryKey = defaultConvertPolicy.SourceEntryKey;//分录关联时使用转换规则配置的源分录
                        }
                        tableNumber = reader.GetTableDefine(ruleMetaData.Rule.SourceFormId, sourceEntryKey, true).TableNumber;
                        // The number derived from the rule must equal the incoming name, ignoring
                        // case; otherwise a KDException stops the operation.
                        if (!sTableName.EqualsIgnoreCase(tableNumber))
                        {
                            string message = string.Format(ResManager.LoadKDString("关联数据包中的表名（{0}）在表定义中不存在，并且也不是转换规则（{1}）映射对应的表名（{2}），请改正。", "00215132030035385", SubSystemType.BOTP), sTableName, ruleMetaData.Rule.Name.ToString(), tableNumber);
                            throw new KDException("GetTableDefineNumber", message);
                        }
                    }
                }
            }
            // Without a rule Id or a default policy, the incoming name itself is cached.
            _dicTableNumber[sTableName] = tableNumber;
            return tableNumber;
        }

        /// <summary>
        /// Adds one SAmount for each write-back field that the conversion rule maps: SFld is the
        /// rule's source field key, TFld the target field key, and Val the link row's amount.
        /// Unmapped fields add nothing.
        /// </summary>
        private void CreateSourceAmountRows(List<Field> writeBackFields, DynamicObject linkEntityRow, Kingdee.BOS.BusinessEntity.BusinessFlow.Row<Kingdee.BOS.BusinessEntity.BusinessFlow.Id> row)
        {
            // Field maps are cached per rule Id; a link row without a rule Id gets no field maps.
            string ruleId = linkEntityRow["RuleId"] as string;
            List<Tuple<Field, string>> writeOutAmounts = LoadWBFieldMaps(ruleId, writeBackFields);
            foreach (Tuple<Field, string> item in writeOutAmounts)
            {
                Field writebackField = item.Item1;
                string fieldMapKey = item.Item2;
                SAmount amountRow = new SAmount
                {
                    SFld = fieldMapKey,
                    TFld = writebackField.Key,
                    Val = Convert.ToDecimal(linkEntityRow[writebackField.PropertyName])
                };
                row.SAmounts.Add(amountRow);
            }
        }

        /// <summary>
        /// 取得单据体数据，特别的是如果单据体是HeadEntity，则自行构造单个DynamicObject
        /// </summary>
        /// <param name="dataObject"></param>
        /// <param name="entity"></param>
        private static DynamicObjectCollection GetDynamicObjectCollection(DynamicObject dataObject, Entity entity)
        {
            DynamicObjectCollection entityRows;
            // Wrapping the bill lets head-level links go through the same row loop as entry links.
            if (entity is HeadEntity)
            {
                entityRows = new DynamicObjectCollection(dataObject.DynamicObjectType, null);
                entityRows.Add(dataObject);

            }
            else
            {
                entityRows = entity.DynamicProperty.GetValue(dataObject) as DynamicObjectCollection;
            }
            return entityRows;
        }

        /// <summary>
        /// 判断是否为一条空的LinkEntityRow
        /// </summary>
        /// <param name="linkEntityRows"></param>
        /// <returns></returns>
        private static bool IsNoLink(DynamicObjectCollection linkEntityRows)
        {
            if (linkEntityRows == null || linkEntityRows.Count == 0)
            {
                return true;
            }
            // Only the first link row is inspected, and a row without an SId property counts as no
            // link.
            string sId = linkEntityRows[0] != null && DynamicObjectUtils.Contains(linkEntityRows[0], "SId") ? Convert.ToString(linkEntityRows[0]["SId"]) : string.Empty;
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(sId) || sId == "0")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 返回指定业务表格的TableId，假定业务基础数据、单据都设计有相应的表格的TableId
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <returns></returns>
        private int GetEntityTableId(string tableName)
        {
            int tableId;
            // Resolves each table name once per instance through ConvertHelper and keeps the Id in
            // dicTable.
            if (!dicTable.TryGetValue(tableName, out tableId))
            {
                tableId = ConvertHelper.GetTrackerTableId(this.Context, tableName, BusinessInfo.GetForm().Id);
                dicTable[tableName] = tableId;
            }
            return tableId;
        }

        /// <summary>
        /// 构建快照内容Id
        /// </summary>
        /// <param name="formId"></param>
        /// <param name="linkEntityKey"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        private string BuildSnapCId(string formId, string linkEntityKey, object id)
        {
            // The Id is formatted with its default string conversion.
            return string.Format("{0},{1},{2}", formId, linkEntityKey, id);
        }

        /// <summary>
        /// 是否为草稿
        /// </summary>
        /// <param name="dataObject"></param>
        /// <param name="statusField"></param>
        /// <returns></returns>
        private bool IsDraftBill(DynamicObject dataObject, BillStatusField statusField)
        {
            // No status field, or a bill without that property, counts as not draft.
            if (statusField == null || statusField.DynamicProperty == null)
            {
                return false;
            }
            if (!dataObject.DynamicObjectType.Properties.ContainsKey(statusField.DynamicProperty.Name))
            {
                return false;
            }
            // The value is upper-cased before comparing, so "z" also matches, and a null status
            // becomes an empty string, which also counts as draft.
            string status = Convert.ToString(statusField.DynamicProperty.GetValue(dataObject)).ToUpperInvariant();
            if (string.IsNullOrWhiteSpace(status) || status == "Z")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 创建插件代理
        /// </summary>
        /// <param name="dataObjects"></param>
        /// <param name="operationNumber"></param>
        private void CreatePlugInProxy(LinkEntity linkEntity, DynamicObject[] dataObjects, string operationNumber)
        {
            List<IBusinessFlowServicePlugIn> servicePlugIns = null;
            // Plugins are created anew on each call, and each receives the whole batch, the
            // operation number and the option before any event fires.
            if (linkEntity.Plugins.Count > 0)
            {
                servicePlugIns = linkEntity.CreateServicePlugIns(this.Context, BusinessInfo);
                foreach (IBusinessFlowServicePlugIn plugIn in servicePlugIns)
                {
                    plugIn.DynamicObjects = dataObjects;
                    plugIn.OperationNumber = operationNumber;
                    plugIn.OperateOption = this.OperateOption;
                }

                _eventsProxy = new BusinessFlowServicePlugInProxy(servicePlugIns);
            }
            else
            {
                // 提供空插件列表，避免外部插件未处理时引发异常
                _eventsProxy = new BusinessFlowServicePlugInProxy();
            }
        }

        /// <summary>
        /// 插件事件，若取消，则不会进行相应的跟踪处理
        /// </summary>
        /// <returns></returns>
        private bool PlugInCancelTrackBusinessFlow()
        {
            // Fresh args on each call, so the result depends only on the current proxy's plugins.
            BeforeTrackBusinessFlowEventArgs args = new BeforeTrackBusinessFlowEventArgs();
            _eventsProxy.FireBeforeTrackBusinessFlow(args);
            return args.Cancel;
        }

        /// <summary>
        /// 获取引用关系数据
        /// </summary>
        /// <param name="ruleId">当前单据的转换规则</param>
        /// <param name="writebackFields">回写属性</param>
        /// <returns></returns>
        protected List<Tuple<Field, string>> LoadWBFieldMaps(string ruleId, List<Field> writebackFields)
        {
            List<Tuple<Field, string>> ruleFixedFlds = null;
            // A null rule Id returns a new empty list that is not cached. The caller reads RuleId
            // with "as string", so a non-string value also arrives here as null.
            if (ruleId == null)
            {
                return new List<Tuple<Field, string>>();
            }
            if (_dctWBFieldMaps.TryGetValue(ruleId, out ruleFixedFlds))
            {
                return ruleFixedFlds;
            }
            ruleFixedFlds = new List<Tuple<Field, string>>();
            // The list is cached before loading. A rule whose metadata fails, or that has no link
            // policy or field maps, keeps an empty map for the instance's lifetime, and the fields
            // passed on the first call fix the map for that rule Id.
            _dctWBFieldMaps.Add(ruleId, ruleFixedFlds);
            // 读取转换规则获得回写字段对应的源字段
            ConvertRuleElement convertRule = null;
            // Load failures are swallowed, leaving convertRule null.
            try
            {
                MetaDataService mdServ = new MetaDataService();
                ConvertRuleMetaData convertRuleMetaObject = mdServ.LoadByModelTypeId(this.Context, ruleId, 790, true) as ConvertRuleMetaData;
                convertRule = convertRuleMetaObject.Rule;
            }
            catch // 无法读取转换规则时不处理
            {
            }
            if (convertRule == null)
            {
                return ruleFixedFlds;
            }
            // 取得默认映射表达式
            LinkEntityPolicyElement sourceLinkPolicy = convertRule.Policies.FirstOrDefault(item => item is LinkEntityPolicyElement) as LinkEntityPolicyElement;
            if (sourceLinkPolicy == null)
            {
                return ruleFixedFlds;
            }
            if (sourceLinkPolicy.FieldMaps == null)
            {
                return ruleFixedFlds;
            }
            foreach (Field amountField in writebackFields)
            {
                string fieldMapKey = string.Empty;
                // Matching uses case-sensitive Equals on the target field key, and only the first
                // matching map is taken.
                FieldMapElement fieldMap = sourceLinkPolicy.FieldMaps.FirstOrDefault(item => amountField.Key.Equals(item.TargetFieldKey));
                if (fieldMap != null)
                {
                    fieldMapKey = fieldMap.SourceFieldKey;
                    ruleFixedFlds.Add(new Tuple<Field, string>(amountField, fieldMapKey));
                }
            }
            return ruleFixedFlds;
        }

        /// <summary>
        /// Read from metadata once per instance for this form and kept in _writeBackRules.
        /// </summary>
        private List<WriteBackRuleElement> LoadRefrenceWriteBackRules()
        {
            if (_writeBackRules == null)
            {
                BusinessFlowMetadataReader mdReader = new BusinessFlowMetadataReader(this.Context);
                _writeBackRules = mdReader.GetWriteBackRulesByForm(BusinessInfo.GetForm().Id);
            }
            return _writeBackRules;
        }

        private void AddEntity(List<string> fieldKeys, Entity entity)
        {
            // Adds the entity's first field, then the first field of each SubEntryEntity ancestor,
            // stopping at a non-sub-entry or a null parent.
            fieldKeys.Add(entity.Fields[0].Key);
            // 添加父实体列，可以确定被引用的行的数据
            while (entity is SubEntryEntity)
            {
                Entity parent = ((SubEntryEntity)entity).ParentEntity;
                if (parent == null)
                {
                    break;
                }
                fieldKeys.Add(parent.Fields[0].Key);
                entity = parent;
            }
        }

        /// <summary>
        /// 单据转换时需要完成单据的附件转移操作
        /// </summary>
        /// <param name="objs">当前单据数据</param>
        private void AttachmentHandler(DynamicObject[] objs)
        {
            if (objs == null || objs.Length == 0)
            {
                return;
            }
            // 仅单据转换生成的数据包带有转换附件信息
            if (!objs[0].DynamicObjectType.Properties.Contains("BOS_ConvertTakeDataInfo"))
            {
                // Only bills that carry this property have conversion attachments; checking the
                // first bill decides for the whole batch.
                return;
            }
            List<ConvertAttachmentResultInfo> allAtts = new List<ConvertAttachmentResultInfo>();
            foreach (DynamicObject dataObj in objs)
            {
                ConvertTakeDataInfo ctdInfo = dataObj["BOS_ConvertTakeDataInfo"] as ConvertTakeDataInfo;
                if (ctdInfo == null)
                {
                    continue;
                }
                List<ConvertAttachmentResultInfo> atts = ctdInfo.Attchments;
                if (atts == null || atts.Count == 0)
                {
                    continue;
                }
                var billNoField = BusinessInfo.GetBillNoField();
                List<ConvertAttachmentResultInfo> convAtts = new List<ConvertAttachmentResultInfo>();
                foreach (ConvertAttachmentResultInfo att in atts)
                {
                    if (billNoField != null)
                    {
                        // The bill number is set only when the form has a bill number field.
                        att.TargetBillNo = ObjectUtils.Object2String(billNoField.DynamicProperty.GetValue(dataObj));
                    }
                    att.TargetBillId = ObjectUtils.Object2String(dataObj["Id"]);
                    Entity entity = BusinessInfo.GetEntity(att.TargetEntityKey);
                    // Head attachments get "-1" as TargetEntityId, while entry and sub-entry
                    // attachments take the row Id found through EntryIndex and SubEntryIndex. An
                    // out-of-range index drops the attachment, and attachments for other entity
                    // kinds are kept with TargetEntityId unchanged.
                    if (entity is HeadEntity)    // 单据头
                    {
                        att.TargetEntityId = "-1";
                    }
                    else if (entity is SubEntryEntity)   // 子分录
                    {
                        SubEntryEntity subEntryEnity = entity as SubEntryEntity;
                        // 父分录集合
                        DynamicObjectCollection parentEntryRowCol = subEntryEnity.ParentEntity.DynamicProperty.GetValue(dataObj) as DynamicObjectCollection;
                        if (att.EntryIndex >= parentEntryRowCol.Count)
                        {
                            continue;
                        }
                        DynamicObject parentEntryRow = parentEntryRowCol[att.EntryIndex];
                        DynamicObjectCollection subEntryCol = subEntryEnity.DynamicProperty.GetValue(parentEntryRow) as DynamicObjectCollection;
                        if (att.SubEntryIndex >= subEntryCol.Count)
                        {
                            continue;
                        }
                        att.TargetEntityId = ObjectUtils.Object2String(subEntryCol[att.SubEntryIndex]["Id"]);
                    }
                    else if (entity is EntryEntity)  // 分录
                    {
                        DynamicObjectCollection entryRowCol = entity.DynamicProperty.GetValue(dataObj) as DynamicObjectCollection;
                        if (att.EntryIndex >= entryRowCol.Count)
                        {
                            continue;
                        }
                        DynamicObject entryRow = entryRowCol[att.EntryIndex];
                        att.TargetEntityId = ObjectUtils.Object2String(entryRow["Id"]);
                    }
                    convAtts.Add(att);
                }
                allAtts.AddRange(convAtts);
            }
            // Called even when the list is empty.
            AttachmentDal.CopyAttachment(this.Context, allAtts);
            if (allAtts.Count == 0)
            {
                return;
            }
            // 刷新附件数
            Field fieldAttCount = BusinessInfo.Entrys[0].Fields.FirstOrDefault(x => x is AttachmentCountField);
            // The count field is searched only on the entity at index 0 of Entrys.
            if (fieldAttCount != null)
            {
                foreach (DynamicObject obj in objs)
                {
                    string objId = ObjectUtils.Object2String(obj["Id"]);
                    // For example, a bill with 2 copied attachments and a count of 3 ends with 5;
                    // bills with no copied attachments are left alone.
                    int attachmentCount = allAtts.Where(x => x.TargetBillId == objId).Count();
                    if (attachmentCount == 0)
                    {
                        continue;
                    }
                    int originAttCount = ObjectUtils.Object2Int(obj[fieldAttCount.PropertyName], 0);
                    obj[fieldAttCount.PropertyName] = originAttCount + attachmentCount;
                    // Set only when at least one bill's count changed.
                    OperateOption.SetVariableValue("needUpdateAttachmentCount", true);
                }
            }
        }
    }
}
