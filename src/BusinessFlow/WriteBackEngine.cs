/*
 * Runs one write-back pass for one rule. Do first collects the source entry ids that the
 * write-back rows reference. It loads those source bills with only the fields that the registered
 * logic units and the plug-in ask for, and starts network control on them. It then links each
 * row's current and history source rows to the loaded records and splits amounts across them.
 * After the write-times cleanup and the real-amount calculation, it sends negative rows and then
 * positive rows through the logic-unit pipeline and saves the loaded bills. The methods share
 * three pieces of state: the per-entry distribution history, the parsed formula variables and the
 * default-value cache. Units registered after Do begins are not initialised by it.
 */
using Kingdee.BOS.App.Core.BusinessFlow.WriteBackLogicUnit;
using Kingdee.BOS.App.Core.NetworkCtrl;
using Kingdee.BOS.App.Core.Query;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.BusinessEntity.BusinessFlow;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.BusinessFlow;
using Kingdee.BOS.Core.BusinessFlow.DistributeLogic;
using Kingdee.BOS.Core.BusinessFlow.PlugIn;
using Kingdee.BOS.Core.BusinessFlow.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Interaction;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Metadata.Util;
using Kingdee.BOS.Core.NetworkCtrl;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Core.Util;
using Kingdee.BOS.KDThread;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Drivers;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Kingdee.BOS.App.Core.BusinessFlow
{
    /// <summary>
    /// 反写引擎类，用来执行一次针对特定反写规则和指定源单记录内码集合的反写操作。
    /// </summary>
    partial class WriteBackEngine
    {
        /// <summary>
        /// Ordered pipeline of logic units. WriteToSourceDataEntity hands every real source row to
        /// each unit in list order, so a unit's position in this list decides when it runs.
        /// </summary>
        private List<AbstractWriteBackLogicUnit> lstWriteBackLogicUnit;

        // 源单分配情况历史记录
        private Dictionary<long, SRowDistributeHis> _dctSourceRowsDistHist = new Dictionary<long, SRowDistributeHis>();

        /// <summary>
        /// Variables parsed from the rule formula in SearchSRCRowsAndDistributeAmount. The field is
        /// null until that method runs. ReplaceWriteBackFieldKey reads it, so CalcTakeMaxValue is
        /// only reachable after the search step has filled it.
        /// </summary>
        private String[] _formulaVars;

        /// <summary>
        /// Cache of resolved default values, keyed by Field instance and filled by GetDefaultValue.
        /// Blank defaults return before reaching the cache and are never stored. Early returns for
        /// non-direct-input lot or text fields are not stored either.
        /// </summary>
        private Dictionary<Field, Object> _dicDefaultCache = new Dictionary<Field, object>();

        /// <summary>
        /// When true, Do skips StartNetworkCtrl. The separate control that LoadWriteBackData begins
        /// through BFNetworkCtrlServiceHelper ignores this flag.
        /// </summary>
        public bool IsCancelNetworkCtrl { get; set; }
        /// <summary>
        /// 构建一个反写引擎对象实例
        /// </summary>
        /// <param name="engineContext">反写引擎执行上下文对象，包含反写执行所需各种参数</param>
        public WriteBackEngine(WriteBackEngineContext engineContext)
        {
            // The context is stored before the units are registered. Units do not receive it at
            // registration; InitLogicUnitContext hands it to them when Do starts.
            this.WriteBackEngineContext = engineContext;

            //注册反写处理管道逻辑
            RegisterLogicUnit(new ExcessCheckBeforeWriteLogic());
            // Registration order is execution order for every source row: the pre-write excess
            // check, commit amount, unit conversion, close row, then the final excess check.
            // Inserting a unit with the indexed overload changes where it runs in this chain.
            RegisterLogicUnit(new CommitAmountLogic());
            RegisterLogicUnit(new UnitTransLogic());
            RegisterLogicUnit(new CloseRowLogic());
            RegisterLogicUnit(new ExcessCheckLogic());
        }

        /// <summary>
        /// 目标单据相同类別（父子单据）的实体，实体关系一致，字段符合反写规则
        /// </summary>
        BusinessInfo SubSrcBusinessInfo { get; set; }

        /// <summary>
        /// Shared with every logic unit. LoadWriteBackData fills its SourceEntity and
        /// SubSrcBusinessInfo, so code that reads those values depends on loading having run.
        /// </summary>
        public WriteBackEngineContext WriteBackEngineContext { get; private set; }

        /// <summary>
        /// Set only by StartNetworkCtrl. It stays null when Do skipped network control, when no
        /// source data was loaded, or when no bill objects were given.
        /// </summary>
        public List<NetworkCtrlResult> NetWorkCtrlResults { get; private set; }
        /// <summary>
        /// Passed together with the rule's WBNetWorkCtrlType to IsUseBFNWCtrl. When that returns
        /// true, LoadWriteBackData begins control over the header ids and Do skips its own
        /// StartNetworkCtrl, so exactly one of the two paths runs.
        /// </summary>
        internal BFNetworkCtrlRequest BFNetworkCtrlRequest { get; set; }

        /// <summary>
        /// 注册反写逻辑处理单元
        /// </summary>
        /// <param name="logicUnit"></param>
        public void RegisterLogicUnit(AbstractWriteBackLogicUnit logicUnit)
        {
            // The list is created on first use. The constructor's registrations always create it
            // before any caller can add more units.
            if (lstWriteBackLogicUnit == null)
            {
                lstWriteBackLogicUnit = new List<AbstractWriteBackLogicUnit>();
            }

            lstWriteBackLogicUnit.Add(logicUnit);
        }

        /// <summary>
        /// 插入反写逻辑处理单元
        /// </summary>
        public void RegisterLogicUnit(AbstractWriteBackLogicUnit logicUnit, int index)
        {
            if (lstWriteBackLogicUnit == null)
            {
                lstWriteBackLogicUnit = new List<AbstractWriteBackLogicUnit>();
            }

            // List.Insert accepts an index from 0 to Count and throws ArgumentOutOfRangeException
            // outside that range. With the five built-in units, index 0 places the new unit before
            // the pre-write excess check, and index 5 appends it.
            lstWriteBackLogicUnit.Insert(index, logicUnit);
        }

        /// <summary>
        /// 初始化逻辑单元上下文
        /// </summary>
        private void InitLogicUnitContext()
        {
            foreach (AbstractWriteBackLogicUnit logicUnit in lstWriteBackLogicUnit)
            {
                // Every unit gets the same context object, so values one unit writes into the
                // context can be seen by the units after it.
                logicUnit.InitializeContext(this.WriteBackEngineContext);
            }
        }

        /// <summary>
        /// 初始化管道逻辑处理单元的记录模型对象
        /// </summary>
        private void InitLogicUnitRowModel()
        {
            foreach (AbstractWriteBackLogicUnit logicUnit in lstWriteBackLogicUnit)
            {
                // Called only when source data was loaded, after distribution has attached source
                // objects to the rows. Units therefore build their row models over linked data.
                logicUnit.InitDynamicRowModel();
            }
        }

        /// <summary>
        /// 执行反写
        /// </summary>
        public void Do()
        {
            // 引擎执行反写后，创建的源单动态对象
            DynamicObject[] billDataObjs = null;

            //初始化反写过程处理管道
            InitLogicUnitContext();

            // 读取的单据集合
            ExtendedDataEntitySet writeBackData = null;

            // 跨实体的源单数据内码集合，key=表标识，value=内码集合
            Dictionary<string, List<long>> sourceEntryIds;

            // 加载源单数据
            bool needLoadSourceData = NeedLoadSourceData(out sourceEntryIds);
            // When no row can write back or no source entry is referenced, loading, network
            // control and distribution are skipped. RemoveWriteTimes, CalcWriteBackRowsRealAmount
            // and WriteToSourceDataEntity still run, for example to clear the rows' source
            // collections. Nothing is saved in that case.
            if (needLoadSourceData)
            {
                // 加载实体上字段
                List<string> fieldKeys = CustomReadFields();

                // billDataObjs receives the raw bill objects that are later saved. writeBackData
                // is an entity-indexed view over those same objects, used for the distribution
                // search and the plug-in save events.
                writeBackData = LoadWriteBackData(fieldKeys, sourceEntryIds, out billDataObjs);

                // 开启网控（定时反写暂时不做）
                if (!this.IsCancelNetworkCtrl
                    && !BFNetworkCtrlServiceHelper.IsUseBFNWCtrl(WriteBackEngineContext.Rule.WBNetWorkCtrlType, this.BFNetworkCtrlRequest))
                {
                    // Throws KDNetCtrlConflictException on the first conflict. This happens before
                    // any amount is distributed or written, so a conflict leaves the loaded
                    // objects untouched.
                    StartNetworkCtrl(billDataObjs);
                }

                // Builds the per-entry history records, releases the amounts that were written
                // earlier, and assigns every pair of current and history rows its amount and
                // source object.
                SearchSRCRowsAndDistributeAmount(writeBackData);

                // 初始化逻辑处理管道的动态记录
                InitLogicUnitRowModel();
            }

            // 去除已反写过的记录集合
            RemoveWriteTimes();

            // 计算反写后金额
            CalcWriteBackRowsRealAmount();

            // 写入当前源单记录的DynamicObject内
            WriteToSourceDataEntity();

            // 如果没有源单记录，不保存
            if (needLoadSourceData)
            {
                // Saves the bill objects exactly as loaded and then changed by the pipeline.
                // writeBackData is passed only to the plug-in's before-save and after-save events.
                SaveSourceData(billDataObjs, writeBackData);
            }
        }

        /// <summary>
        /// Groups source entry ids by table, case-insensitively, over both the current and the
        /// history source rows of each row that can write back. Duplicates are kept, and
        /// LoadSrcBillPKValues removes them later. Example: a row with current rows T1/10 and T1/11
        /// and history row T1/10 gives {T1: [10, 11, 10]}. Only rows are scanned, not the full
        /// change set, so the number of loaded bills stays bounded by what the rows reference.
        /// </summary>
        private bool NeedLoadSourceData(out Dictionary<string, List<long>> sourceEntryIds)
        {
            sourceEntryIds = new Dictionary<string, List<long>>(StringComparer.OrdinalIgnoreCase);
            // 计算反写规则分派记录时，仅在反写记录集中搜索能找到的源单记录（所以只需要扫描
            // 反写记录集，而不需要出钱扫描变化集，可以减少源单对象加载几倍或几十倍）

            if (this.WriteBackEngineContext.WriteBackRows.Count == 0)
                return false;

            int rowCount = this.WriteBackEngineContext.WriteBackRows.Count;
            for (int rIndex = 0; rIndex < rowCount; rIndex++)
            {
                var writeBackRow = this.WriteBackEngineContext.WriteBackRows[rIndex];
                if (writeBackRow.CanWriteBack)
                {
                    WSRow<Id> srcRow;
                    List<long> lstInternalId;
                    // The single-row branch is a shortcut. It has the same effect as the loop
                    // below for a one-element collection.
                    if (writeBackRow.CurrSourceRows.Count == 1)
                    {
                        srcRow = writeBackRow.CurrSourceRows[0];
                        lstInternalId = GetDictionaryValue(sourceEntryIds, srcRow.SId.Tbl);
                        lstInternalId.Add(srcRow.SId.EId);
                    }
                    else
                    {
                        foreach (var currSrcRow in writeBackRow.CurrSourceRows)
                        {
                            lstInternalId = GetDictionaryValue(sourceEntryIds, currSrcRow.SId.Tbl);
                            lstInternalId.Add(currSrcRow.SId.EId);
                        }
                    }
                    {
                        // History rows are collected too. An entry that now appears only in
                        // history must still be loaded so that its earlier amount can be rolled
                        // back and linked for reversal.
                        if (writeBackRow.HistorySourceRows.Count == 1)
                        {
                            srcRow = writeBackRow.HistorySourceRows[0];
                            lstInternalId = GetDictionaryValue(sourceEntryIds, srcRow.SId.Tbl);
                            lstInternalId.Add(srcRow.SId.EId);
                        }
                        else
                        {
                            foreach (var hisSrcRow in writeBackRow.HistorySourceRows)
                            {
                                lstInternalId = GetDictionaryValue(sourceEntryIds, hisSrcRow.SId.Tbl);
                                lstInternalId.Add(hisSrcRow.SId.EId);
                            }
                        }
                    }
                }
            }

            // Empty when rows exist but none can write back, or when none of them carry source
            // rows. Do then skips loading.
            if (sourceEntryIds.Count == 0)
                return false;

            return true;
        }

        /// <summary>
        /// Get-or-add helper. The key comparison follows the dictionary's comparer, which is
        /// OrdinalIgnoreCase for the dictionary NeedLoadSourceData builds.
        /// </summary>
        private List<long> GetDictionaryValue(Dictionary<string, List<long>> dictionary, string key)
        {
            List<long> v = null;
            if (dictionary.TryGetValue(key, out v))
                return v;

            v = new List<long>();
            dictionary[key] = v;
            return v;
        }

        /// <summary>
        /// 查找源单单据需加载的字段
        /// </summary>
        /// <returns>源单实体字段标识集合</returns>
        private List<string> CustomReadFields()
        {
            BusinessFlowServicePlugInProxy plugInProxy = this.WriteBackEngineContext.ServicePlugInProxy;

            List<string> realyFields = new List<string>();

            //读取反写插件逻辑处理所需上源单字段
            foreach (var logicUnit in lstWriteBackLogicUnit)
            {
                // Each unit declares the source fields it needs. Only declared fields are read,
                // and only those fields exist on the loaded objects the units later work on.
                realyFields.AddRange(logicUnit.CustomReadFields());
            }

            //源单编号
            Field billNoInfo = this.WriteBackEngineContext.SourceBusinessInfo.GetBillNoField();
            // The bill number is read so that DoStartNetworkCtrl can show it in the status text. A
            // form without a bill-number field simply skips it.
            if (billNoInfo != null)
                realyFields.Add(billNoInfo.Key);

            // 插件增加
            if (plugInProxy != null)
            {
                AfterCustomReadFieldsEventArgs e = new AfterCustomReadFieldsEventArgs(this.WriteBackEngineContext.SourceBusinessInfo, this.WriteBackEngineContext.Rule, realyFields);
                // The plug-in receives the same list instance, so it can add or remove field keys
                // before loading. Duplicates it introduces are removed in LoadWriteBackData.
                plugInProxy.FireAfterCustomReadFields(e);
            }

            return realyFields;
        }

        /// <summary>
        /// 查找源单
        /// </summary>
        /// <param name="lstFieldKeys">要读的字段标识</param>
        /// <param name="sourceEntryIds">要读的单据内部标识集合</param>
        private ExtendedDataEntitySet LoadWriteBackData(List<string> lstFieldKeys, Dictionary<string, List<long>> sourceEntryIds,
            out DynamicObject[] billDataObjs)
        {
            // Loaded up front so that it is ready for the ambiguity check below.
            string strError1 = ResManager.LoadKDString("同一个反写规则找到了多个源单实体，反写源单不够明确，无法反写！", "002002030024325", SubSystemType.BOS);

            List<DynamicObject> lstSrcBillData = new List<DynamicObject>();

            // Exactly one source table is required. Example: rows that reference entries in two
            // different entities produce two keys and the load throws KDBusinessException. Through
            // Do the zero case cannot occur, because Do calls this only after NeedLoadSourceData
            // returns true.
            if (sourceEntryIds.Count == 0 || sourceEntryIds.Count > 1)
            {
                throw new KDBusinessException("", strError1);

            }

            string tableName = sourceEntryIds.ElementAt(0).Key;

            var entity = GetEntityByTableNumber(tableName);
            // The resolved entity is published on the context. SearchSRCRowsAndDistributeAmount
            // and the maximum-expression parameter use its key.
            this.WriteBackEngineContext.SourceEntity = entity;

            List<long> lstInternalId = sourceEntryIds.ElementAt(0).Value;

            // Case-insensitive set of the requested keys, so that "FQty" and "fqty" count once.
            HashSet<string> fields = new HashSet<string>(lstFieldKeys.Distinct().ToList(), StringComparer.OrdinalIgnoreCase);

            if (entity is EntryEntity && entity.Fields.Count > 0)
            {
                // 对于明细实体来说，它的主键字段不是自动加载的，需要本方法内自动添加上明细实体的第一个字段
                bool canEntryFields = false;
                // Checks whether any field of the entry entity is already requested. Example: if
                // only head fields and the bill number were asked for, none matches and the
                // entity's first field is added, so the sub business info still contains this
                // entry entity.
                foreach (var field in entity.Fields)
                {
                    if (fields.Contains(field.Key))
                    {
                        canEntryFields = true;
                        break;
                    }
                }

                if (!canEntryFields)
                {
                    fields.Add(entity.Fields[0].Key);
                }
            }

            // The trimmed business info covers only the requested fields. SaveSourceData builds
            // its data manager from the same info, so reading and saving use one field set.
            SubSrcBusinessInfo = this.WriteBackEngineContext.SourceBusinessInfo.GetSubBusinessInfo(fields.ToList());
            this.WriteBackEngineContext.SubSrcBusinessInfo = SubSrcBusinessInfo;

            var dbDriver = new OLEDbDriver(this.WriteBackEngineContext.Context);

            OperateOption operateOptions = OperateOption.Create();
            operateOptions.SetVariableValue("CacheMetadata", false);

            var objType = SubSrcBusinessInfo.GetDynamicObjectType();
            var mgr = DataManagerUtils.GetDataManager(objType, dbDriver, operateOptions);

            // Converts entry ids into distinct header ids, because the data manager selects whole
            // bills by header key.
            var ids = LoadSrcBillPKValues(entity, lstInternalId);
            // When bill-level network control applies, it begins over the header ids before the
            // select. The objects are therefore read only after control is in place.
            if (BFNetworkCtrlServiceHelper.IsUseBFNWCtrl(WriteBackEngineContext.Rule.WBNetWorkCtrlType, this.BFNetworkCtrlRequest))
            {
                BFNetworkCtrlServiceHelper.BeginNetworkCtrl(this.WriteBackEngineContext, this.BFNetworkCtrlRequest, ids);
            }
            // The selected objects carry every entry of those bills that the sub business info
            // covers, so later lookups by entry id can find entries beyond the ones directly
            // referenced.
            billDataObjs = mgr.Select(ids, operateOptions).Cast<DynamicObject>().ToArray();

            var manager = new CachedLoadReferenceObjectManager(this.WriteBackEngineContext.Context, objType, dbDriver, false);
            // Loads the reference objects of the selected bills, such as the base data behind
            // their fields, so that formulas and logic units see them filled in.
            manager.Load(billDataObjs);

            ExtendedDataEntitySet s = new ExtendedDataEntitySet();
            // Parsing indexes the data entities by entity key. SearchSRCRowsAndDistributeAmount
            // then reads them back with FindByEntityKey.
            s.Parse(billDataObjs, SubSrcBusinessInfo);
            return s;
        }

        /// <summary>
        /// 查找指定表名对应的实体元数据
        /// </summary>
        /// <param name="tableNumber">表名</param>
        /// <returns>实体元数据对象</returns>
        private Entity GetEntityByTableNumber(string tableNumber)
        {
            // Maps a table number to a TableDefine, then uses its EntityKey to find the entity in
            // the source business info. The result is null when no table definition is found.
            BusinessFlowMetadataReader reader = new BusinessFlowMetadataReader(this.WriteBackEngineContext.Context);
            TableDefine tableDefine = reader.GetTableDefine(tableNumber);

            if (tableDefine == null)
            {
                // 实体元数据包没有读取到时会返回null
                return null;
            }

            return this.WriteBackEngineContext.SourceBusinessInfo.GetEntity(tableDefine.EntityKey);
        }

        /// <summary>
        /// 加载源单PK
        /// </summary>
        /// <param name="sourceEntity"></param>
        /// <param name="sourceEntryIds"></param>
        private long[] LoadSrcBillPKValues(Entity sourceEntity, List<long> sourceEntryIds)
        {
            // For a head entity the ids already are header ids and come back distinct. For entry
            // entities the method queries the header primary key filtered on the entry key, and
            // picks the filter form by count: one id is a parameter, 2 to 49 ids go into an inline
            // IN list, 50 to 499 ids join a table-valued parameter, and 500 or more use a session
            // temp table.
            var form = this.WriteBackEngineContext.SourceBusinessInfo.GetForm();
            string headPkFieldName = form.PkFieldName;

            string sourceEntityEntryPkFieldName = sourceEntity.EntryPkFieldName;

            // The filter key is the entity key, an underscore, and the entity's entry primary-key
            // field name.
            var entryIdKey = sourceEntity.Key + "_" + sourceEntityEntryPkFieldName;

            // Duplicates from NeedLoadSourceData are removed here, so the count that picks the
            // filter form is the count of distinct ids.
            List<long> distInternalIds = sourceEntryIds.Distinct().ToList();

            if (sourceEntity is HeadEntity)
            {
                return distInternalIds.ToArray();
            }

            string filter = string.Empty;
            int count = distInternalIds.Count;

            QueryBuilderParemeter parameters = new QueryBuilderParemeter();

            parameters.FormId = form.Id;
            parameters.BusinessInfo = this.WriteBackEngineContext.SourceBusinessInfo;
            parameters.SelectItems.Add(new SelectorItemInfo(headPkFieldName));
            using (new SessionScope())
            {
                Tuple<string, string> tpTempTable = null;
                List<SqlParam> lstSqlParams = new List<SqlParam>();
                if (count == 1)
                {
                    // The id is bound through @entryId rather than written into the filter text.
                    filter = string.Format("{0} = @entryId", entryIdKey, distInternalIds[0]);
                    lstSqlParams.Add(new SqlParam("@entryId", KDDbType.Int64, distInternalIds[0]));
                }
                else if (count < 50)
                {
                    // The IN list is built from long values, so its text contains only digits,
                    // signs and commas. Example: ids 7, 9 and 12 give "key IN (7,9,12)".
                    filter = string.Format("{0} IN ({1})", entryIdKey, string.Join(",", distInternalIds.Select(x => x)));
                }
                else if (count < 500)
                {
                    // Example: 120 ids go through this branch. They are passed as @PKValue and
                    // joined as alias sp on FId against the entry key. The entry key is added to
                    // the select items after the header key, so p[0] below still reads the header
                    // key.
                    long[] arrPkValue = distInternalIds.ToArray();
                    lstSqlParams.Add(new SqlParam("@PKValue", KDDbType.udt_inttable, arrPkValue));
                    ExtJoinTableDescription extSource = new ExtJoinTableDescription
                    {
                        TableName = StringUtils.GetSqlWithCardinality(arrPkValue.Length, "@PKValue", 1, true),
                        TableNameAs = "sp",
                        FieldName = "FId",
                        ScourceKey = entryIdKey
                    };
                    parameters.ExtJoinTables.Add(extSource);
                    parameters.SelectItems.Add(new SelectorItemInfo(entryIdKey));
                }
                else
                {
                    // Item1 is the temp table name, used for the drop below. Item2 is the select
                    // text, which the EXISTS clause correlates on b.FID.
                    tpTempTable = BFUtils.CreateTempTbWithCardinality(this.WriteBackEngineContext.Context, distInternalIds, null);
                    filter = string.Format("EXISTS ({0} WHERE b.FID={1})", tpTempTable.Item2, entryIdKey);
                }

                parameters.FilterClauseWihtKey = filter;

                QueryService queryService = new QueryService();
                DynamicObjectCollection srcBillIdCollection = queryService.GetDynamicObjectCollection(this.WriteBackEngineContext.Context, parameters, lstSqlParams);
                // The drop runs only when the temp-table branch created a table.
                if (tpTempTable != null && !String.IsNullOrWhiteSpace(tpTempTable.Item1))
                {
                    DBUtils.DropSessionTemplateTable(this.WriteBackEngineContext.Context, tpTempTable.Item1);
                }
                // Several entries of one bill yield the same header key. Distinct collapses them,
                // so three entries of one bill produce one id.
                return srcBillIdCollection.Select(p => Convert.ToInt64(p[0])).Distinct().ToArray();
            }
        }

        /// <summary>
        /// 启动网控
        /// </summary>
        /// <param name="billDataObjs">源单数据</param>
        private void StartNetworkCtrl(DynamicObject[] billDataObjs)
        {
            // The results are stored even when a conflict is found. The first failed item's
            // message becomes the exception text. Example: three bills where the second is locked
            // throws with the second bill's message.
            List<NetworkCtrlResult> lstResult = DoStartNetworkCtrl(billDataObjs);
            NetWorkCtrlResults = lstResult;
            if (lstResult != null)
            {
                List<NetworkCtrlResult> lstConflict = new List<NetworkCtrlResult>();

                foreach (var item in lstResult)
                {
                    if (item.StartSuccess == false)
                    {
                        lstConflict.Add(item);
                    }
                }

                if (lstConflict.Count > 0)
                {
                    string message = lstConflict[0].Message;
                    throw new KDNetCtrlConflictException(message);
                }
            }
        }

        /// <summary>
        /// 监控特定源单数据在本次反写过程中能不受到其它人影响
        /// </summary>
        /// <param name="billDataObjs">源单数据</param>
        private List<NetworkCtrlResult> DoStartNetworkCtrl(DynamicObject[] billDataObjs)
        {
            // Returns null when no bill objects are given. Otherwise it builds one runtime
            // parameter per bill under a single control object keyed by the rule id.
            List<NetworkCtrlResult> retVal = null;
            if (billDataObjs == null)
                return retVal;

            // 构造出网控标识
            Form form = this.SubSrcBusinessInfo.GetForm();
            Field fieldNoFld = SubSrcBusinessInfo.GetBillNoField();
            string ruleOperationDesc = ResManager.LoadKDString("反写", "002002030022966", SubSystemType.BOS);
            NetworkCtrlObject ctrlObj = new NetworkCtrlObject()
            {
                Id = this.WriteBackEngineContext.Rule.Id,
                StartInternal = "1", // 默认启动网控内控
                NetCtrlNumber = "WriteBack", // 反写固定的网控编号
                NetCtrlName = new LocaleValue(ruleOperationDesc), // 反写固定的网控名称
                Description = new LocaleValue(ruleOperationDesc), // 反写规则描述
                MetaObjectId = form.Id, // 变化集对应的元数据标识
                OperationId = "WriteBack", // 反写动作标识
                Type = NetworkCtrlType.RuleOperate, // 规则动作的网控
                IsDefaultInternal = "1",
            };

            List<NetWorkRunTimeParam> lstNetParams = new List<NetWorkRunTimeParam>();

            foreach (var billDataObj in billDataObjs)
            {
                NetWorkRunTimeParam netParam = new NetWorkRunTimeParam();
                netParam.BillName = form.Name;
                // InterID is the bill's first property value, converted to text.
                netParam.InterID = Convert.ToString(billDataObj[0]);
                netParam.OperationName = new LocaleValue(ruleOperationDesc);

                // 状态条要带单据编码
                string billNo = GetBillNo(billDataObj, fieldNoFld);
                // The status text is "operation-form" when the bill number is blank and
                // "operation-form-number" otherwise.
                if (String.IsNullOrWhiteSpace(billNo))
                    netParam.OperationDesc = ruleOperationDesc + "-" + form.Name;
                else
                    netParam.OperationDesc = ruleOperationDesc + "-" + form.Name + "-" + billNo;

                lstNetParams.Add(netParam);
            }

            if (lstNetParams.Count == 0)
                return retVal;

            // Created with TransactionScopeOption.Suppress, the option that runs the enclosed work
            // outside the surrounding transaction. The scope is completed before returning.
            using (var tran = new KDTransactionScope(System.Transactions.TransactionScopeOption.Suppress))
            {
                NetworkCtrlService netCtrl = new NetworkCtrlService();
                retVal = netCtrl.BatchBeginNetCtrl(this.WriteBackEngineContext.Context, ctrlObj, lstNetParams, false);
                tran.Complete();
            }
            return retVal;
        }

        /// <summary>
        /// Returns an empty string when the form has no bill-number field. Convert.ToString also
        /// turns a null value into an empty string.
        /// </summary>
        private string GetBillNo(DynamicObject billDataObj, Field billNoField)
        {
            if (billNoField == null)
                return string.Empty;

            return Convert.ToString(billNoField.DynamicProperty.GetValue(billDataObj));
        }

        /// <summary>
        /// 保存当前源单记录（DynamicObject中的记录）
        /// </summary>
        /// <param name="billDataObjs">将要保存的源单记录</param>
        private void SaveSourceData(DynamicObject[] billDataObjs, ExtendedDataEntitySet writeBackData)
        {
            BusinessFlowServicePlugInProxy plugInProxy = this.WriteBackEngineContext.ServicePlugInProxy;
            if (plugInProxy != null)
            {
                BeforeSaveWriteBackDataEventArgs e = new BeforeSaveWriteBackDataEventArgs(this.WriteBackEngineContext.SourceBusinessInfo, writeBackData);
                // The event receives the entity view before saving, so a plug-in can still change
                // values on the shared bill objects.
                plugInProxy.FireBeforeSaveWriteBackData(e);
            }

            var dbDriver = new OLEDbDriver(this.WriteBackEngineContext.Context);

            OperateOption operateOptions = OperateOption.Create();
            operateOptions.SetVariableValue("CacheMetadata", false);

            // 启用批量处理机制
            if (this.WriteBackEngineContext.SourceBusinessInfo.GetForm().IsBulkInsert == 1)
            {
                operateOptions.SetVariableValue("BatchSize", 2000);
                operateOptions.SetVariableValue("BulkCopy", true);
            }

            // Uses the same sub business info that the objects were loaded with, so the save
            // matches the loaded field set.
            BusinessInfo billBizInfo = this.SubSrcBusinessInfo;
            var mgr = DataManagerUtils.GetDataManager(billBizInfo.GetDynamicObjectType(true), dbDriver, operateOptions);
            mgr.Save(billDataObjs);

            if (plugInProxy != null)
            {
                AfterSaveWriteBackDataEventArgs e = new AfterSaveWriteBackDataEventArgs(this.WriteBackEngineContext.SourceBusinessInfo, writeBackData);
                plugInProxy.FireAfterSaveWriteBackData(e);
            }
        }

        /// <summary>
        /// 同步反写规则中的源单记录与当前源单记录（对于范围类规则，尤其重要）
        /// </summary>
        /// <param name="currentSourceRows">当前源单记录集合</param>
        /// <param name="historySourceRows">已反写过的记录集合</param>
        /// <returns>比较后的记录集合</returns>
        private static AED<WSRow<Id>> SyncWriteBackSourceRow(WSRows<Id> currentSourceRows, WSRows<Id> historySourceRows)
        {
            // Matches the two sets by SId.CId. Within one set a repeated key keeps its last row.
            // Example: current {A, B} and history {B, C} give EditList (B, B), AddList A and
            // DeleteList C.
            AED<WSRow<Id>> retVal = new AED<WSRow<Id>>();
            Dictionary<string, WSRow<Id>> dictCSR = new Dictionary<string, WSRow<Id>>();
            Dictionary<string, WSRow<Id>> dictHSR = new Dictionary<string, WSRow<Id>>();
            foreach (var row in currentSourceRows)
            {
                var key = row.SId.CId;
                dictCSR[key] = row;
            }

            foreach (var row in historySourceRows)
            {
                var key = row.SId.CId;
                dictHSR[key] = row;
            }

            foreach (KeyValuePair<string, WSRow<Id>> cRow in dictCSR)
            {
                string key = cRow.Key;
                WSRow<Id> csRow = cRow.Value;
                WSRow<Id> hsRow = null;
                if (dictHSR.TryGetValue(key, out hsRow))
                {
                    // 实际上在这个地方需不需要加1，判断对应的记录是不是再继续反写，但是这要看什么场合？比如先反单一记录
                    // 反写规则，反写方式是累加，反写后客户修改下源单，然后整单反写，会出现源单和已反写都有同样的KEY的记录
                    // 这种情况有反复反写的嫌疑，对于按差额方式更新记录的反写类型并不合理。当然实际场合未见过这样的使用情况
                    retVal.EditList.Add(new Tuple<WSRow<Id>, WSRow<Id>>(csRow, hsRow)); // 反写记录
                    // Removing the matched key leaves only history-only rows in dictHSR. The loop
                    // below turns those into deletions.
                    dictHSR.Remove(key); // 把已反写记录中对应的记录去掉，方便后续处理（需要被删除的记录）
                }
                else
                {
                    retVal.AddList.Add(csRow); // 下游单据增加了一行记录
                }
            }

            // 只存在于已场前记录集中的记录，需要被删除
            foreach (KeyValuePair<string, WSRow<Id>> hRow in dictHSR)
            {
                WSRow<Id> hsRow = hRow.Value;
                retVal.DeleteList.Add(hsRow);
            }

            return retVal;
        }

        /// <summary>
        /// 搜索反写规则的源单记录
        /// </summary>
        /// <param name="writeBackData">源单数据</param>
        private void SearchSRCRowsAndDistributeAmount(ExtendedDataEntitySet writeBackData)
        {
            // 源单的反写前余额、反写前差额获得
            // 源单的已反写过的余额

            // 先把源单的所有分录或头记录的所有金额字段的值初始化
            Entity entity = this.WriteBackEngineContext.SourceEntity;
            // Creates one history record per loaded row of the source entity. Each record is keyed
            // by the row's first property value converted to long, which is the key that
            // SearchSourceDataEntity later looks up with SId.EId.
            ExtendedDataEntity[] dataEntities = writeBackData.FindByEntityKey(entity.Key);
            foreach (var dataEntity in dataEntities)
            {
                long internalId = Convert.ToInt64(dataEntity.DataEntity[0]);
                SRowDistributeHis histDistRecord = new SRowDistributeHis
                {
                    EntityId = internalId,
                    RowDataEntity = dataEntity.DataEntity
                };
                _dctSourceRowsDistHist[internalId] = histDistRecord;
            }

            // 初始化分配上限表达式缓存
            VerifyExpressionParameter vep = null;
            // The expression parameter is built only when the rule has a maximum expression and is
            // not a repeat write-back. When it stays null, CalcSRCRowMaxAmount throws as soon as a
            // multi-source distribution is needed.
            if (this.WriteBackEngineContext.Rule.MaxDistributeExpression != null
                && this.WriteBackEngineContext.Rule.WriteBackType != WriteBackType.重复反写)
            {
                vep = new VerifyExpressionParameter(this.WriteBackEngineContext.Context, this.WriteBackEngineContext.SubSrcBusinessInfo,
                    this.WriteBackEngineContext.SourceEntity.Key, this.WriteBackEngineContext.Rule.MaxDistributeExpression,
                    this.WriteBackEngineContext.FunctionLib);
            }

            // 缓存反写计算公式的解析结果
            _formulaVars = CalcExprParser.GetExprVariables(this.WriteBackEngineContext.Rule.Formula,
                BFUtils.GetExprssionTip(this.WriteBackEngineContext.Rule));

            // 先将源单的所有分配记录清除（部分反写的情况会被影响）
            foreach (var row in this.WriteBackEngineContext.WriteBackRows)
            {
                // All releases run before any distribution. Every row's earlier amount is
                // therefore credited to RollBackValue before any capacity is measured. If the two
                // steps were interleaved, a later row's rollback would arrive after earlier rows
                // had already been capped.
                ReleaseDistHis(row);
            }

            foreach (var row in this.WriteBackEngineContext.WriteBackRows)
            {
                SearchSRCRowAndDistributeAmount(row, vep);
            }
        }

        /// <summary>
        /// 释放源单记录对历史分配情况
        /// </summary>
        /// <param name="writebackrow"></param>
        private void ReleaseDistHis(WRule<Id> writebackrow)
        {
            // 解决启动网控的BUG时，移除启动网控过程中可能引发的异常
            if (!writebackrow.CanWriteBack)
                return;

            // 释放历史源单记录对源单分配的影响
            foreach (var hsRow in writebackrow.HistorySourceRows)
            {
                // RollBackValue adds up the amounts that history rows wrote earlier. Example: a
                // history row with Val 30 raises the record's capacity by 30.
                SRowDistributeHis histDistRecord = SearchSourceDataEntity(hsRow.SId.EId);
                if (histDistRecord != null)
                {
                    histDistRecord.RollBackValue += hsRow.Val;
                    hsRow.SourceDataEntity = histDistRecord.RowDataEntity;
                }
            }
        }

        /// <summary>
        /// 在源单数据中搜索和当前记录相匹配的源单记录并把金额分配给当前记录
        /// </summary>
        /// <param name="writebackrow">反写规则中的一行记录对象</param>
        private void SearchSRCRowAndDistributeAmount(WRule<Id> writebackrow, VerifyExpressionParameter maxAmountCalcParameter)
        {
            // 分解记录
            int csrcount = writebackrow.CurrSourceRows.Count;
            // Both counts are read before the CanWriteBack check and select the branches below.
            int hsrcount = writebackrow.HistorySourceRows.Count;

            // 解决启动网控的BUG时，移除启动网控过程中可能引发的异常
            if (!writebackrow.CanWriteBack)
                return;

            /*
             * op：反写操作类型（目前支持的类型有三种：累计关联反写、累计反向反写、顺序反向反写）
             * cs：当前源单记录集合
             * hs：已反写记录集合
             * x：同一个反写规则会发生的运算（包含4种情况）---省略说明，情况太复杂
             * y: 四种情况的下一状态
             */

            // remote执行的简化场合
            {
                // 重复反写，直接按当前记录集合分派
                if (writebackrow.WT == (int)WriteBackType.重复反写)
                {
                    // When the row's WT matches the repeat write-back type, current rows are only
                    // linked to their source objects. Their Val is left unchanged and nothing is
                    // added to DistValue.
                    foreach (var srcRow in writebackrow.CurrSourceRows)
                    {
                        SRowDistributeHis histDistRecord = SearchSourceDataEntity(srcRow.SId.EId);
                        if (histDistRecord != null)
                        {
                            srcRow.SourceDataEntity = histDistRecord.RowDataEntity;
                        }
                    }

                    return;
                }


                // 仅仅考虑撤销反写的情况了
                if (csrcount == 0)
                {
                    // With no current rows the pass can only undo. History rows are linked so that
                    // their earlier values can be reversed.
                    foreach (var hsRow in writebackrow.HistorySourceRows)
                    {
                        SRowDistributeHis histDistRecord = SearchSourceDataEntity(hsRow.SId.EId);
                        if (histDistRecord != null)
                        {
                            hsRow.SourceDataEntity = histDistRecord.RowDataEntity;
                        }
                    }
                    return;
                }
            }

            // 本地执行复杂场合
            {
                // 计算出成对的 cs-hs 记录
                List<Tuple<WSRow<Id>, WSRow<Id>>> lstTupleSourceRows;
                // With no history, every current row is paired with null and receives a fresh
                // share of the amount.
                if (hsrcount == 0)
                {
                    // cs和hs单侧增加的情况
                    lstTupleSourceRows = new List<Tuple<WSRow<Id>, WSRow<Id>>>();
                    foreach (var srcRow in writebackrow.CurrSourceRows)
                    {
                        lstTupleSourceRows.Add(new Tuple<WSRow<Id>, WSRow<Id>>(srcRow, null));
                    }
                    DistributeSourceRowsAmount(writebackrow, lstTupleSourceRows, maxAmountCalcParameter);
                    return;
                }

                lstTupleSourceRows = new List<Tuple<WSRow<Id>, WSRow<Id>>>();
                if (csrcount == 1 && hsrcount == 1)
                {
                    // 执行比较简单的情况
                    WSRow<Id> csRow = writebackrow.CurrSourceRows[0];
                    WSRow<Id> hsRow = writebackrow.HistorySourceRows[0];

                    // Same CId: the current row replaces its history. Different CId: the current
                    // row is treated as new, and the history row is linked only so that its
                    // earlier amount can be reversed.
                    if (csRow.SId.CId.Equals(hsRow.SId.CId))
                    {
                        lstTupleSourceRows.Add(new Tuple<WSRow<Id>, WSRow<Id>>(csRow, hsRow));
                    }
                    else
                    {
                        lstTupleSourceRows.Add(new Tuple<WSRow<Id>, WSRow<Id>>(csRow, null));

                        // 只存在于已反写記錄集中的記錄，需要被刪除
                        SRowDistributeHis histDistRecord = SearchSourceDataEntity(hsRow.SId.EId);
                        if (histDistRecord != null)
                        {
                            hsRow.SourceDataEntity = histDistRecord.RowDataEntity;
                        }
                    }
                }
                else
                {
                    // 执行复杂的情况（比较繁琐）
                    var aed = SyncWriteBackSourceRow(writebackrow.CurrSourceRows, writebackrow.HistorySourceRows);
                    // Matched pairs come first and added rows follow. This order is the order the
                    // distribution logic sees.
                    foreach (var tRow in aed.EditList)
                    {
                        lstTupleSourceRows.Add(new Tuple<WSRow<Id>, WSRow<Id>>(tRow.Item1, tRow.Item2));
                    }

                    foreach (var addRow in aed.AddList)
                    {
                        lstTupleSourceRows.Add(new Tuple<WSRow<Id>, WSRow<Id>>(addRow, null));
                    }

                    // Deleted history rows get no share of the amount. They are only linked to
                    // their source object for reversal.
                    foreach (var delRow in aed.DeleteList)
                    {
                        // 建立上源单与被删除的反操作的关系
                        SRowDistributeHis histDistRecord = SearchSourceDataEntity(delRow.SId.EId);
                        if (histDistRecord != null)
                        {
                            delRow.SourceDataEntity = histDistRecord.RowDataEntity;
                        }
                    }
                }

                // 开始分派源单金额
                DistributeSourceRowsAmount(writebackrow, lstTupleSourceRows, maxAmountCalcParameter);
            }
        }

        /// <summary>
        /// 搜索缓存的源单记录值
        /// </summary>
        /// <param name="sourceEntityId">单据体内分录标识</param>
        /// <returns></returns>
        private SRowDistributeHis SearchSourceDataEntity(long sourceEntityId)
        {
            // Returns null when the entry was not among the loaded rows of the source entity.
            // Callers leave such rows unlinked.
            SRowDistributeHis histDistRecord = null;
            if (_dctSourceRowsDistHist.TryGetValue(sourceEntityId, out histDistRecord))
            {
                return histDistRecord;
            }

            return null;
        }

        /// <summary>
        /// 反写金额到源单
        /// </summary>
        private void DistributeSourceRowsAmount(WRule<Id> writebackrow, List<Tuple<WSRow<Id>, WSRow<Id>>> lstTupleSourceRows,
            VerifyExpressionParameter maxAmountCalcParameter)
        {
            // 一对一反写处理：不启动分配逻辑
            if (lstTupleSourceRows.Count == 1)
            {
                // A single pair receives the row's full Val directly. No capacity is calculated
                // and no maximum expression is required.
                var tuple = lstTupleSourceRows[0];
                RegistDistributeValue(tuple, writebackrow.Val);
                return;
            }

            // 启动分配逻辑
            AbstractDistributeLogic distributeLogic = null;
            // Weighted distribution uses the row's scale and rounding mode. Sequential
            // distribution starts with an empty DistributeRows list that CalcSRCRowMaxAmount
            // fills.
            if (this.WriteBackEngineContext.Rule.DistributeType == DistributeType.按权重)
            {
                WeightLogic weightLogic = new WeightLogic
                {
                    Amount = writebackrow.Val,
                    Scale = writebackrow.Scale,
                    RoundMode = writebackrow.RoundMode
                };
                distributeLogic = weightLogic;
            }
            else if (this.WriteBackEngineContext.Rule.DistributeType == DistributeType.按顺序)
            {
                TopDownLogic topDownLogic = new TopDownLogic();
                topDownLogic.Amount = writebackrow.Val;
                topDownLogic.DistributeRows = new List<DistributeRow>();
                distributeLogic = topDownLogic;
            }

            // 计算出每行记录的可分配金额
            CalcSRCRowMaxAmount(writebackrow, lstTupleSourceRows, maxAmountCalcParameter, distributeLogic);

            // 执行分配
            distributeLogic.Distribute();
            // CalcSRCRowMaxAmount filled DistributeRows in tuple order, so position i maps each
            // result back to its pair.
            int i = 0;
            foreach (var distRow in distributeLogic.DistributeRows)
            {
                var tuple = lstTupleSourceRows[i];
                RegistDistributeValue(tuple, distRow.RealDistributeAmount);
                i++;
            }

            // 删除反写结果等于0的实际下游数据行
            int len = writebackrow.CurrSourceRows.Count;
            // The loop runs backwards so that Remove does not shift the rows not yet visited.
            // Example: current Vals 5, 0, 3 leave 5 and 3.
            for (int j = len - 1; j >= 0; j--)
            {
                var srcRow = writebackrow.CurrSourceRows[j];
                if (srcRow.Val == 0)
                {
                    writebackrow.CurrSourceRows.Remove(srcRow);
                }
            }
        }

        /// <summary>登记已分配记录</summary>
        private void RegistDistributeValue(Tuple<WSRow<Id>, WSRow<Id>> tuple, decimal distValue)
        {
            // Sets the current row's Val to its share and adds that share to the record's
            // DistValue. That lowers the capacity the next pair sees on the same source record, so
            // two rows on one record with capacity 100 cannot both take 100.
            SRowDistributeHis histDistRecord = SearchSourceDataEntity(tuple.Item1.SId.EId);
            if (histDistRecord == null)
            {
                // 对于Null记录行，保持Null状态
                return;
            }

            var srcDynObj = histDistRecord.RowDataEntity;
            // 建立当前源单记录与源单记录的引用关系
            tuple.Item1.SourceDataEntity = srcDynObj;
            if (tuple.Item2 != null)
                tuple.Item2.SourceDataEntity = srcDynObj;

            // 将分配的金额登记到一个类似资源管理器的对象内
            tuple.Item1.Val = distValue;

            // 登记更新已分配记录
            histDistRecord.DistValue += distValue;
        }

        /// <summary>
        /// 计算TupleSourceRow的最大分配额
        /// </summary>
        private void CalcSRCRowMaxAmount(WRule<Id> writebackrow, List<Tuple<WSRow<Id>, WSRow<Id>>> lstTupleSourceRows,
            VerifyExpressionParameter maxAmountCalcParameter, IDistributeLogic distributeLogic)
        {
            //反写规则不为空的情况下，设置的上限表达式为空进行相关处理
            if (maxAmountCalcParameter == null)
            {
                // Thrown only on the multi-pair path, because the single-pair path never calls
                // this method.
                throw new KDExceptionValidate("", ResManager.LoadKDString("反写规则缺少分配上限", "002002030007681", SubSystemType.BOS),
                  ResManager.LoadKDString("反写规则缺少分配上限，在有多源单时，无法分配！请重新配置反写规则。", "002002030007684", SubSystemType.BOS));
            }

            // 再次校正源单行的源单记录的分配金额
            foreach (var tRow in lstTupleSourceRows)
            {
                SRowDistributeHis histDistRecord = SearchSourceDataEntity(tRow.Item1.SId.EId);
                if (histDistRecord == null)
                {
                    // 对于Null记录行，保持Null状态
                    continue;
                }
                DynamicObject curSourceObject = histDistRecord.RowDataEntity;
                // 计算出源单上限值
                decimal calcSRow = 0;
                // The maximum expression is evaluated once per source record and cached in
                // CalcValue. Later pairs on the same record reuse it.
                if (!histDistRecord.HadCalc)
                {
                    maxAmountCalcParameter.ActiveRow = curSourceObject;
                    histDistRecord.CalcValue = Convert.ToDecimal(CalcExprParser.GetExpressionValue(maxAmountCalcParameter));
                    histDistRecord.HadCalc = true;
                }

                // Example: CalcValue 100, RollBackValue 30 and DistValue 40 give a capacity of 90.
                calcSRow = histDistRecord.CalcValue + histDistRecord.RollBackValue - histDistRecord.DistValue;

                decimal modValue = calcSRow;
                //反写规则允许在里面（明细界面定义）定义反写多少
                if (writebackrow.HadRecordTakeAmount)
                {
                    // When the row carries its own take amount, the smaller value by absolute size
                    // wins. Example: capacity 90 and take 50 give 50. Capacity -20 and take 50
                    // give -20.
                    decimal takeMaxValue = CalcTakeMaxValue(writebackrow, tRow.Item1.MaxVal);
                    modValue = GetAbsMinValue(calcSRow, takeMaxValue);
                }

                distributeLogic.DistributeRows.Add(new DistributeRow
                {
                    MaxDistributeAmount = modValue
                });

                // 建立源单记录与当前记录之间的关系
                tRow.Item1.SourceDataEntity = curSourceObject;
                if (tRow.Item2 != null)
                    tRow.Item2.SourceDataEntity = curSourceObject;

            }
        }

        /// <summary>
        /// 计算出取上游数值
        /// </summary>
        /// <param name="writebackrow"></param>
        /// <param name="writebackFieldValue"></param>
        /// <returns></returns>
        private decimal CalcTakeMaxValue(WRule<Id> writebackrow, decimal writebackFieldValue)
        {
            // Substitutes the row's MaxVal for the target field's variable in the rule formula and
            // evaluates the result against the target data entity. When nothing was substituted,
            // MaxVal itself is returned.
            bool isNeedReplace = false;

            //替換關鍵字別名為反寫字段標示
            string calcFormula = ReplaceWriteBackFieldKey(this.WriteBackEngineContext.Rule.Formula,
                writebackrow.TFld, writebackFieldValue, ref isNeedReplace);

            decimal result = writebackFieldValue;
            if (isNeedReplace)
            {
                // The formula is evaluated in the context of the entity that owns the target
                // field.
                var target = this.WriteBackEngineContext.TargetBusinessInfo.GetField(writebackrow.TFld).Entity;
                result = Convert.ToDecimal(CalcExprParser.GetExpressionValue(writebackrow.TargetDataEntity,
                    this.WriteBackEngineContext.TargetBusinessInfo, target.Key, this.WriteBackEngineContext.Context, calcFormula));

            }
            return result;
        }

        /// <summary>
        /// 替换反写字段标识
        /// </summary>
        /// <param name="oldFormula"></param>
        /// <param name="writebackFieldKey"></param>
        /// <param name="writebackFieldValue"></param>
        /// <param name="needReplace"></param>
        /// <returns></returns>
        private string ReplaceWriteBackFieldKey(string oldFormula, string writebackFieldKey, decimal writebackFieldValue,
            ref bool needReplace)
        {
            string targetFormula = oldFormula;
            // A formula with at most one variable is returned unchanged with needReplace false.
            // The caller then uses the raw value.
            if ((this._formulaVars).Length <= 1)
            {
                needReplace = false;
                return targetFormula;
            }

            foreach (string v in this._formulaVars)
            {
                if (string.IsNullOrWhiteSpace(v))
                    continue;

                // Every variable equal to the target field key, ignoring case, is replaced by the
                // value's text. Example: variables X and Y with X as the key turn "X*Y" into
                // "12.5*Y".
                if (StringUtils.EqualsIgnoreCase(v, writebackFieldKey))
                {
                    targetFormula = targetFormula.Replace(v, writebackFieldValue.ToString());
                    needReplace = true;
                }
            }

            return targetFormula;
        }

        /// <summary>
        /// 获取绝对值较小的数
        /// </summary>
        /// <param name="value1"></param>
        /// <param name="value2"></param>
        /// <returns></returns>
        private decimal GetAbsMinValue(decimal value1, decimal value2)
        {
            //取数来源单最大差额
            decimal modValue = value1;

            //与目标单剩余待取金额比较
            if (Math.Abs(value1) > Math.Abs(value2))
            {
                modValue = value2;
            }

            return modValue;
        }

        /// <summary>
        /// 去除已反写过的记录集合
        /// </summary>
        private void RemoveWriteTimes()
        {
            // For each row that can write back, both current and history source rows are reported
            // to the context under the rule group. Source records that appear several times are
            // then written only once.
            foreach (var wRule in this.WriteBackEngineContext.WriteBackRows)
            {
                // 解决启动网控的BUG时，移除启动网控过程中可能引发的异常
                if (!wRule.CanWriteBack)
                    continue;

                // 阻止反复反写的行移除掉金额（由于废弃了IgnoreNet反写表达式，就用重复反写的规则进行处理）
                foreach (var csRow in wRule.CurrSourceRows)
                {
                    this.WriteBackEngineContext.RemoveWriteTime(csRow.SId.CId, this.WriteBackEngineContext.Rule.RuleGroup);
                }

                // 解决源单天然或自然重复（同一条源单记录收录了多次）的情况使其只反写一次
                foreach (var csRow in wRule.HistorySourceRows)
                {
                    this.WriteBackEngineContext.RemoveWriteTime(csRow.SId.CId, this.WriteBackEngineContext.Rule.RuleGroup);
                }
            }
        }

        /// <summary>
        /// 计算反写规则的实际反写记录集
        /// </summary>
        private void CalcWriteBackRowsRealAmount()
        {
            // 计算实际反写金额
            // op：反写操作类型（目前支持的类型有三种：累计关联反写、累计反向反写、顺序反向反写）
            // vt：单据字段的值
            // src：源单数据记录
            // ot：目标单单据记录
            // y1：当前反写的结果值

            string currCId;
            foreach (var row in this.WriteBackEngineContext.WriteBackRows)
            {
                // The written-key defaults to the rule group alone. Rows with a source id use
                // "CId_group" instead. Rows without a source id all share the bare group key.
                currCId = this.WriteBackEngineContext.Rule.RuleGroup;
                // 退单相关的下游记录，源单是没有内码的
                if (row.SId != null)
                {
                    currCId = row.SId.CId + "_" + currCId;
                    // 源单记录已反写过，做个标记（用于帮助提示）
                    SourceRowWriteTimes sourceRowWriteTimes = null;
                    if (this.WriteBackEngineContext.SourceRowWriteTimes.TryGetValue(row.SId.CId, out sourceRowWriteTimes))
                    {
                        // Recorded only when the context has write-time data for this CId.
                        row.LeftWriteTimes = sourceRowWriteTimes.WriteTimes(this.WriteBackEngineContext.Rule.RuleGroup);
                    }
                    if (this.WriteBackEngineContext.WritedCIds.Contains(currCId))
                    {
                        row.CIdIsWrited = true;
                    }
                }

                // Computes the row's real source rows from the current write-back operation type.
                // WriteToSourceDataEntity consumes those rows.
                row.CalcRealAmount(this.WriteBackEngineContext.CurrWriteBackOpType);
                // The key is added only after a real write-back with WriteTimes above 1. Later
                // rows with the same key see CIdIsWrited set.
                if (row.WriteTimes > 1 && row.RealSourceRows.Count > 0 && !this.WriteBackEngineContext.WritedCIds.Contains(currCId))
                {
                    // 只有至少反写了一次的才算
                    this.WriteBackEngineContext.WritedCIds.Add(currCId);
                }
            }

            //标记来源为退回时的目标单据已退回的预警数值标识
            EavlWriteBackFallbackValue();
        }

        /// <summary>
        /// 写入到源单上
        /// </summary>
        private void WriteToSourceDataEntity()
        {
            // 按反写金额的正负分开登记实际反写记录，负数记录先反写
            List<Tuple<WSRow<Id>, WRule<Id>>> lstPositiveRows = new List<Tuple<WSRow<Id>, WRule<Id>>>();
            // Rows with Val 0 go into the positive list. Only strictly negative values run first.
            List<Tuple<WSRow<Id>, WRule<Id>>> lstNegativeRows = new List<Tuple<WSRow<Id>, WRule<Id>>>();
            foreach (var writebackrow in this.WriteBackEngineContext.WriteBackRows)
            {
                bool hasRealRow = false;
                if (writebackrow.CanWriteBack)
                {
                    foreach (WSRow<Id> srcRow in writebackrow.RealSourceRows)
                    {
                        hasRealRow = true;
                        if (srcRow.Val >= 0)
                        {
                            lstPositiveRows.Add(new Tuple<WSRow<Id>, WRule<Id>>(srcRow, writebackrow));
                        }
                        else
                        {
                            lstNegativeRows.Add(new Tuple<WSRow<Id>, WRule<Id>>(srcRow, writebackrow));
                        }
                        // One log entry for each real source row, holding its final value.
                        this.WriteBackEngineContext.WBLogHelper.AddWBRowInfo(writebackrow.Id, writebackrow.Row, WBMsgType.actualValue, srcRow.Val, srcRow);
                    }
                }
                // Logged for every row. The flag is false for rows that cannot write back or that
                // have no real source rows.
                this.WriteBackEngineContext.WBLogHelper.AddWBRowInfo(writebackrow.Id, writebackrow.Row, WBMsgType.lastCanWriteBack, hasRealRow, null);
            }

            // 执行反写逻辑处理管道
            foreach (var tuple in lstNegativeRows)
            {
                // Decreases run before increases. Any unit that checks a running total on a source
                // record therefore sees an increase only after the decreases to that record are
                // applied.
                foreach (AbstractWriteBackLogicUnit logicUnit in lstWriteBackLogicUnit)
                {
                    // Units receive the current pair through properties, so each unit's WriteBack
                    // works only on the pair set just before it.
                    logicUnit.WriteBackRow = tuple.Item2;
                    logicUnit.SourceRow = tuple.Item1;
                    logicUnit.WriteBack();
                }
            }

            foreach (var tuple in lstPositiveRows)
            {
                foreach (AbstractWriteBackLogicUnit logicUnit in lstWriteBackLogicUnit)
                {
                    logicUnit.WriteBackRow = tuple.Item2;
                    logicUnit.SourceRow = tuple.Item1;
                    logicUnit.WriteBack();
                }
            }

            foreach (WRule<Id> writebackrow in this.WriteBackEngineContext.WriteBackRows)
            {
                // 对于删除的记录，清除上游引用关系
                if (writebackrow.SRs != null)
                {
                    foreach (var srcRow in writebackrow.SRs)
                    {
                        // Entries of SRs whose SId equals the row's own SId are set to null.
                        if (srcRow.SId == writebackrow.Row.SId)
                            srcRow.SId = null;
                    }
                }
                if (!writebackrow.CanWriteBack)
                {
                    // For rows that cannot write back only the current rows are cleared. History
                    // and real rows are kept.
                    writebackrow.CurrSourceRows.Clear();
                    continue;
                }

                // All three collections are emptied, so the row objects no longer hold source data
                // objects after the pass.
                writebackrow.CurrSourceRows.Clear();
                writebackrow.HistorySourceRows.Clear();
                writebackrow.RealSourceRows.Clear();
            }
        }

        /// <summary>
        /// Returns null for any field.
        /// </summary>
        private object GetClearValue(Field sField)
        {
            return null;
        }

        private object GetDefaultValue(Field sField)
        {
            // A blank default returns null without being cached.
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(sField.DefValue))
            {
                return null;
            }

            if (_dicDefaultCache.ContainsKey(sField))
            {
                return _dicDefaultCache[sField];
            }
            object result = sField.DefValue;
            // Lot fields and base-data text fields that are not in direct-input mode return the
            // raw DefValue object. That value is neither converted nor cached.
            if (sField is LotField)
            {
                var lotField = sField as LotField;
                //直接选择的情况不处理
                if (lotField.InputModel != LotField.Enum_InputModel.DirectInput)
                {
                    return result;
                }
            }
            else if (sField is BaseDataTextField)
            {
                var basedataTextField = sField as BaseDataTextField;
                //直接选择的情况不处理
                if (basedataTextField.InputModel != BaseDataTextField.Enum_InputModel.DirectInput)
                {
                    return result;
                }

            }

            //若反写字段为基础资料字段且基础资料指向的基类对象主键,获取缺省值
            if (sField is BaseDataField)
            {
                var baseDataField = sField as BaseDataField;
                //若缺省值引用类型不为NULL则进行配置判断
                if (baseDataField.LookUpObject != null)
                {
                    //缺省值的标识是编码或者名称或者是就是ID
                    var para = new QueryBuilderParemeter();
                    //使用缺省值引用的格式
                    para.FormId = baseDataField.LookUpObject.FormId;
                    // Finds the referenced record by its number field. Single quotes in the
                    // default are doubled so that the value stays inside the literal.
                    para.FilterClauseWihtKey =
                        string.Format("{0}='{1}'", baseDataField.LookUpObject.NumberFieldName, Convert.ToString((object)sField.DefValue.Value).Replace("'", "''"));
                    var viewService = new ViewService();
                    var objs = viewService.LoadFromCache(this.WriteBackEngineContext.Context, baseDataField.RefFormDynamicObjectType,
                        para);
                    // The first matching record becomes the default. When none matches, the method
                    // throws with the rule name, or the rule id when the name is blank, and the
                    // field name.
                    if ((objs != null) && (objs.Count() > 0))
                    {
                        result = objs[0];
                    }
                    else
                    {
                        var strRuleEntityName = ObjectUtils.GetString(this.WriteBackEngineContext.Rule.Name);
                        if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(strRuleEntityName))
                        {
                            strRuleEntityName = this.WriteBackEngineContext.Rule.Id;
                        }
                        string sMessage = string.Format(ResManager.LoadKDString("反写规则【{0}】中配置的上游单据反写字段【{1}】的缺省值已被删除或被禁用。", "002002000005392", SubSystemType.BOS), 
                            strRuleEntityName, ObjectUtils.GetString(sField.Name));
                        throw new KDExceptionValidate("", "", sMessage);
                    }
                }
            }
            else
            {
                // Non-base-data fields use DefValue.Value.
                result = (sField.DefValue == null) ? string.Empty : sField.DefValue.Value;
            }
            if (sField is DateTimeField)
            {
                DateTime d;
                // Text that DateTime.TryParse accepts becomes a DateTime. Anything else is left as
                // it is.
                if (result != null && DateTime.TryParse(result.ToString(), out d))
                {
                    result = d;
                }
            }
            // Stored per Field instance, so later rows reuse the lookup and the conversion.
            _dicDefaultCache[sField] = result;
            return result;
        }
    }
}
