/*
 * Builds the list of source-to-target conversion records used by reservation logic, each carrying
 * both bills' identity and a base quantity. InitProperty reads MRP_DATAPOLICY rows to learn which
 * target forms count as planning forms, flattens ReserveContext.RouteTrees into DicTreeNodes, and
 * asks the subclass for the quantity field, the stock flag and the row precondition.
 * AnalysisRouteToConvertRow then filters sheet rows, groups them by source FormId and resolves
 * bill info and quantities, filling currentDataBillMap along the way for the map builders to read.
 * When the subclass reports a stock bill, GetInventoryInfo keeps only records matched in
 * T_STK_INVMINUSCHECK for the current OperationId and adds inventory data to them.
 */
using Kingdee.BOS.BusinessEntity.BusinessFlow;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.BusinessFlow.ReserveLogic;
using Kingdee.BOS.Core.DependencyRules.RowModel;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.Expression.FuncDefine;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Metadata.Util;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Kingdee.BOS.App.Data;

namespace Kingdee.BOS.App.Core.BusinessFlow.ReserveLogic
{
    /// <summary>
    /// Subclasses supply GetQtyField, GetIsStockBill and GetPreCondition, and may override
    /// IsRelease, IsOutStock and Do. State lives in instance fields, so InitProperty must run
    /// before the conversion and delete-list methods, because they read DicTreeNodes, QtyField,
    /// IsStockBill and the MRP form lists.
    /// </summary>
    public abstract class AbstractReserveLinkService
    {
        /// <summary>
        /// Written as the FormID of InventoryInfo on every record that GetInventoryInfo keeps.
        /// </summary>
        protected const string STK_Inventory = "STK_Inventory";
        /// <summary>
        /// Supplies the Context for every service call, the Sheets and RouteTrees to analyse,
        /// TargetBusinessInfo for entity lookups, FormOption for OperationId, and AEDRows for
        /// deletions.
        /// </summary>
        public ReserveContext ReserveContext;
        /// <summary>
        /// Set by InitProperty from GetQtyField. Its Key is matched case-insensitively against each
        /// SAmounts entry's TFld, and its Entity.Key picks the inventory row in GetInventoryInfo.
        /// </summary>
        public Field QtyField { get; set; }
        /// <summary>
        /// When true, every conversion list passes through GetInventoryInfo, which drops records
        /// that have no matching inventory row.
        /// </summary>
        public bool IsStockBill { get; set; }

        /// <summary>
        /// 将WB中的业务单据转换为用户可用的业务单据
        /// </summary>
        public List<BusinessFlowConvertInfo> ConverInfoInWb { get; set; }

        /// <summary>
        /// Maps a table name (Id.Tbl) to a TableDefine whose FormId and EntityKey drive grouping
        /// and metadata loading.
        /// </summary>
        protected BusinessFlowMetadataService reader = new BusinessFlowMetadataService();

        /// <summary>
        /// Distinct DstFormId_Id values from all loaded policy rows. GetRealSrcBillNode searches
        /// this list when IsOutStock returns false.
        /// </summary>
        public List<string> MrpBills = new List<string>();
        /// <summary>
        /// The subset of policy rows whose SrcControlEntity equals FDemandEntity, ignoring case. It
        /// is used instead of MrpBills when IsOutStock returns true.
        /// </summary>
        public List<string> MrpDemandBills = new List<string>();

        /// <summary>
        /// Every route node reachable from the context's route trees, with repeats removed by
        /// Distinct.
        /// </summary>
        public List<RouteTreeNode> AllRouteTreeNodes = new List<RouteTreeNode>();

        /// <summary>
        /// Keyed by a node's CId concatenated with its parent's CId, and the first node stored for
        /// a key wins. Rows are looked up with row.Id.CId + row.SId.CId, so a row finds a node only
        /// when its Id and SId pair matches a node and parent pair.
        /// </summary>
        protected Dictionary<string, RouteTreeNode> DicTreeNodes = new Dictionary<string, RouteTreeNode>();

        /// <summary>
        /// Keyed by Convert.ToInt64 of each target row data entity's "Id". It is rebuilt by
        /// AnalysisRouteToConvertRow and read as a fallback by CreateBillInfoMap and as the only
        /// source by CreateBillInfoMapByMenData.
        /// </summary>
        protected Dictionary<long, DynamicObject> currentDataBillMap = new Dictionary<long, DynamicObject>();

        public AbstractReserveLinkService(ReserveContext reserveContext)
        {
            this.ReserveContext = reserveContext;
        }

        public virtual void Do()
        {
            // The base implementation only initialises state, and overrides are expected to call
            // it before using the conversion results.
            InitProperty();
        }

        public void InitProperty()
        {
            // Loads the policy rows once. The two lists below are derived from the same rows.
            List<DynamicObject> lstMrpDataBillItem = LoadMrpDataBills();

            MrpBills = lstMrpDataBillItem.Select(p => p["DstFormId_Id"].ToString()).Distinct().ToList();

            MrpDemandBills = lstMrpDataBillItem.Where(p => StringUtils.EqualsIgnoreCase(p["SrcControlEntity"].ToString(), "FDemandEntity"))
                .Select(p => p["DstFormId_Id"].ToString()).Distinct().ToList();

            // Beyond returning the flat list, this fills DicTreeNodes. That must happen before
            // AnalysisRouteToConvertRow, whose route lookups would otherwise all miss.
            AllRouteTreeNodes = GetAllNotes();

            // QtyField must be set before conversion, because quantity extraction dereferences
            // QtyField.Key.
            QtyField = GetQtyField();

            IsStockBill = GetIsStockBill();

            // Rows that fail either filter, or whose route node has no planning-form ancestor, do
            // not appear in the result.
            ConverInfoInWb = AnalysisRouteToConvertRow();

            if (IsStockBill)
            {
                // Replaces the list with only the records that have an inventory match. A missing
                // OperationId empties it entirely.
                ConverInfoInWb = GetInventoryInfo(ConverInfoInWb);
            }
        }

        /// <summary>
        /// 按照对应的关系，分析单据的转换关系
        /// </summary>
        /// <returns></returns>
        public List<BusinessFlowConvertInfo> AnalysisRouteToConvertRow()
        {
            // Header-level condition, evaluated once per sheet against the head data entity with
            // entity key "FBillHead". Blank means no header filtering.
            string userOption = this.ReserveContext.ReserveServiceMetaData.PreCondition;

            // Row-level condition from the subclass, evaluated against each row's data entity
            // using the target table's entity key.
            string option = this.GetPreCondition();

            // Loaded from the first row seen in any accepted sheet, even if that row is then
            // filtered out. Its EntityKey is used for every row's filter and for entityInfo below.
            TableDefine targetTableInfo = null;

            List<BusinessFlowConvertInfo> result = new List<BusinessFlowConvertInfo>();

            List<Row<Id>> lstRow = new List<Row<Id>>();

            foreach (Sheet<Id> sheet in this.ReserveContext.Sheets)
            {
                // Sheets without rows are skipped before their first row is dereferenced.
                if (ListUtils.IsEmpty(sheet.Rows))
                {
                    continue;
                }

                // The first row's parent object stands for the bill head. A row with no parent is
                // itself used as the head, and GetHeadData then climbs to the root object.
                DynamicObject headEntityInfo = sheet.Rows.FirstOrDefault().DataEntity.Parent as DynamicObject;

                if (ObjectUtils.IsNullOrEmpty(headEntityInfo))
                {
                    headEntityInfo = sheet.Rows.FirstOrDefault().DataEntity;
                }

                DynamicObject dyHeadEntity = GetHeadData(headEntityInfo);

                // A failed header condition excludes the whole sheet, not just single rows.
                if (!string.IsNullOrWhiteSpace(userOption) && !ValidateFilterExpression(dyHeadEntity, userOption, "FBillHead"))
                {
                    continue;
                }

                foreach (Row<Id> row in sheet.Rows)
                {
                    if (targetTableInfo == null)
                    {
                        // Loaded lazily, so only when at least one sheet reaches this loop.
                        targetTableInfo = reader.LoadTableDefine(this.ReserveContext.Context, row.Id.Tbl);
                    }

                    //解析在editForm的过滤条件，如果不满足，需要排除掉

                    if (!string.IsNullOrWhiteSpace(option) && !ValidateFilterExpression(row.DataEntity, option, targetTableInfo.EntityKey))
                    {
                        continue;
                    }

                    // Only rows that passed both the header and the row filters are collected.
                    lstRow.Add(row);
                }
            }

            // Groups the surviving rows by source FormId. Routed rows with no planning-form
            // ancestor are dropped here.
            Dictionary<string, List<ConvertDetailInfo>> dicToBeConvertTableInfo = this.GetBatchConvertDetaiInfo(lstRow);

            // Empty when no row survived filtering or every routed row was dropped, so
            // targetTableInfo is not used on that path.
            if (ListUtils.IsEmpty<string>(dicToBeConvertTableInfo.Keys))
            {
                return result;
            }

            Entity entityInfo = ReserveContext.TargetBusinessInfo.GetEntity(targetTableInfo.EntityKey);

            List<ConvertDetailInfo> listAll = dicToBeConvertTableInfo.Values.SelectMany(p => p).ToList();

            // Must come before the target map is built, because CreateBillInfoMapByMenData reads
            // only this map.
            currentDataBillMap = CreateDataBillMap(listAll.Select(p => p.Row.DataEntity).ToList());

            // The target map is built from in-memory row data with no query, and is shared across
            // all groups so GetBatchConvertInfo does not rebuild it.
            var targetBillMap = this.CreateBillInfoMapByMenData(listAll.Select(p => p.TargetId).Distinct().ToList(), entityInfo, ReserveContext.TargetBusinessInfo);

            foreach (var value in dicToBeConvertTableInfo)
            {
                // Each group shares one source form, so GetBatchConvertInfo queries source bill
                // info once per group.
                result.AddRange(this.GetBatchConvertInfo(value.Value, targetBillMap));
            }

            return result;
        }

        /// <summary>
        /// Indexes data entities by their "Id" value converted to long. Duplicates keep the first
        /// object seen, so two rows with Id 7 leave only the first.
        /// </summary>
        private Dictionary<long, DynamicObject> CreateDataBillMap(IEnumerable<DynamicObject> dataEntity)
        {
            Dictionary<long, DynamicObject> dic = new Dictionary<long, DynamicObject>();

            long Id;

            foreach (DynamicObject item in dataEntity)
            {
                Id = Convert.ToInt64(item["Id"]);
                if (!dic.ContainsKey(Id))
                {
                    dic[Id] = item;
                }
            }

            return dic;
        }

        /// <summary>
        /// Single-row counterpart of the batch path, used by GetConvertDeleteInfoInWb. It loads
        /// metadata and bill info for each row separately and returns null when a routed row has no
        /// planning-form ancestor.
        /// </summary>
        protected BusinessFlowConvertInfo GetConvetInfo(Row<Id> row)
        {
            Id srcId;
            Id targetId;

            SAmounts sAmounts = null;

            BusinessFlowConvertInfo convertInfo = null;

            RouteTreeNode routeNodeInfo = null;

            // A hit means the row sits in a route tree, and the source is then the nearest
            // planning-form ancestor rather than the row's own SId.
            DicTreeNodes.TryGetValue(row.Id.CId + row.SId.CId, out routeNodeInfo);

            if (routeNodeInfo == null)
            {
                // Without a route node the row's own SId, Id and SAmounts are used directly.
                srcId = row.SId;
                targetId = row.Id;
                sAmounts = row.SAmounts;
            }
            else
            {
                // The search starts at the parent because the node itself is the target.
                RouteTreeNode realSrcNode = GetRealSrcBillNode(routeNodeInfo.ParentNode);

                if (realSrcNode == null)
                {
                    return convertInfo;
                }

                srcId = realSrcNode.Id;
                targetId = routeNodeInfo.Id;
                sAmounts = routeNodeInfo.SAmounts;
            }

            TableDefine srcTableInfo = reader.LoadTableDefine(this.ReserveContext.Context, srcId.Tbl);

            convertInfo = new BusinessFlowConvertInfo();

            // Passing null makes GetBillInfoByTableInfo load the source entry through the view
            // service by its EId.
            convertInfo.SrcBillInfo = GetBillInfoByTableInfo(srcTableInfo, srcId, null);

            TableDefine targetTableInfo = reader.LoadTableDefine(this.ReserveContext.Context, targetId.Tbl);

            // The row's own data entity is passed, so no load is needed for the target.
            convertInfo.TargetBillInfo = GetBillInfoByTableInfo(targetTableInfo, targetId, row.DataEntity);
            convertInfo.TargetEntryRowData = row.DataEntity;

            convertInfo.TargetEntity = ReserveContext.TargetBusinessInfo.GetEntity(targetTableInfo.EntityKey);

            // Takes the first SAmounts entry whose TFld equals QtyField.Key, ignoring case. For
            // example, TFld "FQty" with Val 5 and a key of "fqty" gives 5.
            var result = sAmounts.Where(p => p.TFld.Equals(this.QtyField.Key, StringComparison.OrdinalIgnoreCase));

            if (ListUtils.IsEmpty(result))
            {
                // With no matching amount, the quantity is read from the row itself through a row
                // model, and it stays 0 when the row has no data entity.
                convertInfo.BaseConvertQty = 0;

                if (row.DataEntity != null)
                {
                    DynamicRowModel rowModel = new DynamicRowModel(convertInfo.TargetEntity.Key, ReserveContext.TargetBusinessInfo);

                    rowModel.SetRowContext(row.DataEntity);

                    convertInfo.BaseConvertQty = Convert.ToDecimal(rowModel.GetFieldSimpleValue(QtyField.Key));
                }
            }
            else
            {
                convertInfo.BaseConvertQty = result.FirstOrDefault().Val;
            }

            return convertInfo;
        }

        /// <summary>
        /// 按照当前关系，获取细分的转换列表
        /// </summary>
        /// <param name="lstRow"></param>
        /// <returns></returns>
        protected Dictionary<string, List<ConvertDetailInfo>> GetBatchConvertDetaiInfo(List<Row<Id>> lstRow)
        {
            // Resolves the source and target Id for each row the same way as GetConvetInfo, but
            // only records them. For example, two rows whose sources belong to form A and one to
            // form B give {A: [2 items], B: [1 item]}.
            Dictionary<string, List<ConvertDetailInfo>> dic = new Dictionary<string, List<ConvertDetailInfo>>();

            if (ListUtils.IsEmpty(lstRow))
            {
                return dic;
            }

            Id srcId;
            Id targetId;

            SAmounts sAmounts = null;

            RouteTreeNode routeNodeInfo = null;

            foreach (Row<Id> row in lstRow)
            {
                // Reset per row so that no value from the previous iteration leaks into this one.
                srcId = null;
                targetId = null;
                sAmounts = null;
                routeNodeInfo = null;

                DicTreeNodes.TryGetValue(row.Id.CId + row.SId.CId, out routeNodeInfo);

                if (routeNodeInfo == null)
                {
                    srcId = row.SId;
                    targetId = row.Id;
                    sAmounts = row.SAmounts;
                }
                else
                {
                    RouteTreeNode realSrcNode = GetRealSrcBillNode(routeNodeInfo.ParentNode);

                    if (realSrcNode == null)
                    {
                        // A routed row with no planning-form ancestor is left out of every group.
                        continue;
                    }

                    srcId = realSrcNode.Id;
                    targetId = routeNodeInfo.Id;
                    sAmounts = routeNodeInfo.SAmounts;
                }

                ConvertDetailInfo detailInfo = new ConvertDetailInfo(srcId, targetId, row, sAmounts, QtyField);

                // The table definition is needed only for the FormId that is used as the grouping
                // key.
                TableDefine srcTableInfo = reader.LoadTableDefine(this.ReserveContext.Context, srcId.Tbl);

                List<ConvertDetailInfo> lstDitail = null;

                // The first row of a form creates its list, and later rows append to it.
                if (dic.TryGetValue(srcTableInfo.FormId, out lstDitail))
                {
                    lstDitail.Add(detailInfo);
                }
                else
                {
                    lstDitail = new List<ConvertDetailInfo>();

                    lstDitail.Add(detailInfo);

                    dic[srcTableInfo.FormId] = lstDitail;
                }
            }

            return dic;
        }

        /// <summary>
        /// 按照转换明细，批量获取转换信息
        /// </summary>
        /// <param name="lstConvetDetailInfo"></param>
        /// <param name="targetBillMap"></param>
        /// <returns></returns>
        protected List<BusinessFlowConvertInfo> GetBatchConvertInfo(List<ConvertDetailInfo> lstConvetDetailInfo, Dictionary<Id, OriBillInfo> targetBillMap = null)
        {
            // Source and target metadata are taken from the first item and applied to all items.
            // This fits the grouping by source FormId done in GetBatchConvertDetaiInfo.
            List<BusinessFlowConvertInfo> result = new List<BusinessFlowConvertInfo>();

            if (ListUtils.IsEmpty(lstConvetDetailInfo))
            {
                return result;
            }

            ConvertDetailInfo detailInfo = lstConvetDetailInfo.FirstOrDefault();

            TableDefine srcTableInfo = reader.LoadTableDefine(this.ReserveContext.Context, detailInfo.SrcId.Tbl);

            TableDefine targetTableInfo = reader.LoadTableDefine(this.ReserveContext.Context, detailInfo.TargetId.Tbl);

            FormMetadata srcMeta = this.LoadFormMetadata(srcTableInfo.FormId);

            Entity srcEntityInfo = srcMeta.BusinessInfo.GetEntity(srcTableInfo.EntityKey);

            Entity targetEntityInfo = ReserveContext.TargetBusinessInfo.GetEntity(targetTableInfo.EntityKey);

            // Source bill info always comes from a database query, with one entry per source Id in
            // this group.
            Dictionary<Id, OriBillInfo> srcBillMap = this.CreateBillInfoMap(lstConvetDetailInfo.Select(p => p.SrcId).ToList(), srcEntityInfo, srcMeta.BusinessInfo);

            // Only when no prebuilt map is passed is the target queried from the database.
            // AnalysisRouteToConvertRow passes the in-memory map instead.
            if (targetBillMap == null)
            {
                targetBillMap = this.CreateBillInfoMap(lstConvetDetailInfo.Select(p => p.TargetId).ToList(), targetEntityInfo, ReserveContext.TargetBusinessInfo);
            }

            // One row model is reused for the whole group, and SetRowContext re-points it at each
            // row before reading the quantity.
            DynamicRowModel rowModel = new DynamicRowModel(targetEntityInfo.Key, ReserveContext.TargetBusinessInfo);

            foreach (ConvertDetailInfo convertInfo in lstConvetDetailInfo)
            {
                BusinessFlowConvertInfo businessFlowConvetInfo = new BusinessFlowConvertInfo();

                // Both maps were built from these same Id values, so each item has an entry.
                businessFlowConvetInfo.SrcBillInfo = srcBillMap[convertInfo.SrcId];

                businessFlowConvetInfo.TargetBillInfo = targetBillMap[convertInfo.TargetId];

                businessFlowConvetInfo.TargetEntryRowData = convertInfo.Row.DataEntity;
                businessFlowConvetInfo.TargetEntity = targetEntityInfo;

                SAmounts sAmounts = convertInfo.SAmounts;

                // Same quantity rule as GetConvetInfo: first matching SAmounts value, else the
                // row's own field value, else 0.
                var qtyAmounts = sAmounts.Where(p => p.TFld.Equals(this.QtyField.Key, StringComparison.OrdinalIgnoreCase));

                if (ListUtils.IsEmpty(qtyAmounts))
                {
                    businessFlowConvetInfo.BaseConvertQty = 0;

                    if (convertInfo.Row.DataEntity != null)
                    {
                        rowModel.SetRowContext(convertInfo.Row.DataEntity);

                        businessFlowConvetInfo.BaseConvertQty = Convert.ToDecimal(rowModel.GetFieldSimpleValue(QtyField.Key));
                    }
                }
                else
                {
                    businessFlowConvetInfo.BaseConvertQty = qtyAmounts.FirstOrDefault().Val;
                }

                result.Add(businessFlowConvetInfo);
            }

            return result;
        }

        /// <summary>
        /// Creates a session temp table with a single FID int column, bulk-inserts the given ids
        /// into it, indexes FID and returns the generated table name.
        /// </summary>
        private string InsertIdsToTempTable(global::Kingdee.BOS.Context context, Array ids)
        {
            string fields = "(FID int)";
            var result = DBUtils.CreateSessionTemplateTable(context, "TM_MFG_FID", fields);
            var dt = new DataTable();
            dt.Columns.Add("FID");
            dt.BeginLoadData();
            foreach (var item in ids)
            {
                // Each id becomes a one-column row, in array order.
                dt.LoadDataRow(new[] { item }, true);
            }
            dt.EndLoadData();
            // Setting the name lets BulkInserts target the temp table just created.
            dt.TableName = result;

            DBUtils.BulkInserts(context, dt);
            DBUtils.CreateSessionTemplateTableIndex(context, string.Format("CREATE INDEX IDX_MFG_FID_ID ON {0}(FID)", result));
            return result;
        }

        /// <summary>
        /// Builds bill info without any query, from currentDataBillMap keyed by each Id's EId. A
        /// missing object yields "0" for InterID, EntryID and BillNo, and BillNo is set only when
        /// the form has a bill number field.
        /// </summary>
        protected Dictionary<Id, OriBillInfo> CreateBillInfoMapByMenData(List<Id> lstBillInfo, Entity entityInfo, BusinessInfo businessinfo)
        {
            var dic = new Dictionary<Id, OriBillInfo>();

            var billNoField = businessinfo.GetBillNoField();
            var formid = businessinfo.GetForm().Id;

            if (entityInfo is HeadEntity)
            {
                foreach (var item in lstBillInfo)
                {
                    OriBillInfo oriBillInfo = new OriBillInfo();
                    oriBillInfo.FormID = formid;

                    DynamicObject billInfo = null;

                    // For a head entity the looked-up object is itself the bill.
                    this.currentDataBillMap.TryGetValue(item.EId, out billInfo);

                    if (billInfo != null)
                    {
                        oriBillInfo.InterID = billInfo["Id"].ToString();
                    }
                    else
                    {
                        oriBillInfo.InterID = "0";
                    }

                    if (billNoField != null)
                    {
                        if (billInfo != null)
                        {
                            oriBillInfo.BillNo = billInfo[billNoField.PropertyName].ToString();
                        }
                        else
                        {
                            oriBillInfo.BillNo = "0";
                        }
                    }

                    // Duplicate Ids simply overwrite the same entry.
                    dic[item] = oriBillInfo;
                }
            }
            else
            {
                foreach (var item in lstBillInfo)
                {
                    OriBillInfo oriBillInfo = new OriBillInfo();
                    oriBillInfo.FormID = formid;

                    DynamicObject billInfo = null;
                    DynamicObject entryInfo = null;

                    // For an entry entity the looked-up object is the entry row, and its root
                    // object supplies the header id and bill number.
                    this.currentDataBillMap.TryGetValue(item.EId, out entryInfo);

                    billInfo = GetHeadData(entryInfo);

                    if (billInfo != null)
                    {
                        oriBillInfo.InterID = billInfo["Id"].ToString();
                    }
                    else
                    {
                        oriBillInfo.InterID = "0";
                    }

                    if (entryInfo != null)
                    {
                        oriBillInfo.EntryID = entryInfo["Id"].ToString();
                    }
                    else
                    {
                        oriBillInfo.EntryID = "0";
                    }

                    if (billNoField != null)
                    {
                        if (billInfo != null)
                        {
                            oriBillInfo.BillNo = billInfo[billNoField.PropertyName].ToString();
                        }
                        else
                        {
                            oriBillInfo.BillNo = "0";
                        }
                    }

                    dic[item] = oriBillInfo;
                }
            }

            return dic;
        }

        /// <summary>
        /// 获取满足取数条件的实际单据信息
        /// </summary>
        /// <param name="lstBillInfo"></param>
        /// <param name="entityInfo"></param>
        /// <param name="businessInfo"></param>
        /// <returns></returns>
        protected Dictionary<Id, OriBillInfo> CreateBillInfoMap(List<Id> lstBillInfo, Entity entityInfo, BusinessInfo businessInfo)
        {
            // Queries bill info for the given Ids by joining a table-valued parameter of distinct
            // EIds. Ids the query does not return fall back to currentDataBillMap, and after that
            // to "0".
            var dic = new Dictionary<Id, OriBillInfo>();

            var lstNeedSelectedFields = new List<string>();

            var keyField = string.Empty;

            var billNoField = businessInfo.GetBillNoField();

            // The primary key is aliased as Id so that CreateOriBillInfo and the fallback both
            // read "Id".
            lstNeedSelectedFields.Add(businessInfo.GetForm().PkFieldName + " as Id");

            QueryBuilderParemeter parameter = new QueryBuilderParemeter();

            parameter.FormId = businessInfo.GetForm().Id;

            if (billNoField != null)
            {
                // The bill number is aliased to its PropertyName, so the same indexer reads it
                // from query rows and from data entities.
                lstNeedSelectedFields.Add(billNoField.Key + string.Format(" as {0}", billNoField.PropertyName));
            }

            //转单据，单头
            if (entityInfo is HeadEntity)
            {
                // Distinct keeps the table parameter free of repeats. Every original Id still gets
                // a map entry in the loop below.
                long[] ids = lstBillInfo.Select(p => p.EId).Distinct().ToArray();

                // Builds the SQL text for the @spFId table parameter, which is joined on its FId
                // column to the form's primary key.
                string sqlText = Kingdee.BOS.Util.StringUtils.GetSqlWithCardinality(ids.Count(), "@spFId", 1);

                parameter.ExtJoinTables.Add(new ExtJoinTableDescription
                {
                    TableName = sqlText,
                    TableNameAs = "sp",
                    FieldName = "FId",
                    ScourceKey = businessInfo.GetForm().PkFieldName
                });

                parameter.SqlParams.Add(new SqlParam("@spFId", KDDbType.udt_inttable, ids.ToArray()));

                parameter.SelectItems = SelectorItemInfo.CreateItems(lstNeedSelectedFields.ToArray());

                DynamicObjectCollection collection = ServiceHelper.GetService<IQueryService>().GetDynamicObjectCollection(this.ReserveContext.Context,
                    parameter);

                // Query rows are keyed by header id, matching the EId used for lookups below.
                var keyValuePairs = collection.ToDictionary(p => Convert.ToInt64(p["Id"]));

                foreach(var item in lstBillInfo)
                {
                    DynamicObject billInfo = null;

                    keyValuePairs.TryGetValue(item.EId, out billInfo);

                    OriBillInfo oriBillInfo = new OriBillInfo();

                    if (billInfo != null)
                    {
                        // On a query hit only FormID and InterID come from CreateOriBillInfo.
                        // BillNo is filled afterwards from the same query row.
                        oriBillInfo = this.CreateOriBillInfo(billInfo, businessInfo.GetForm().Id, true);
                    }
                    else
                    {
                        oriBillInfo.FormID = businessInfo.GetForm().Id;

                        // On a miss, billInfo becomes the in-memory object, so BillNo below is
                        // read from it, or set to "0" if it is absent too.
                        this.currentDataBillMap.TryGetValue(item.EId, out billInfo);

                        if (billInfo != null)
                        {
                            oriBillInfo.InterID = billInfo["Id"].ToString();
                        }
                        else
                        {
                            oriBillInfo.InterID = "0";
                        }
                    }

                    if (billNoField != null)
                    {
                        if (billInfo != null)
                        {
                            oriBillInfo.BillNo = billInfo[billNoField.PropertyName].ToString();
                        }
                        else
                        {
                            oriBillInfo.BillNo = "0";
                        }
                    }

                    dic[item] = oriBillInfo;
                }
            }
            //转单据，单身
            else
            {
                // The entry primary key column is named by entity key and pk field name, so an
                // entity "E" with pk "P" gives "E_P".
                string entryKey = $"{entityInfo.Key}_{entityInfo.EntryPkFieldName}";

                lstNeedSelectedFields.Add(entryKey + " as EntryId");

                parameter.SelectItems = SelectorItemInfo.CreateItems(lstNeedSelectedFields.ToArray());

                long[] ids = lstBillInfo.Select(p => p.EId).Distinct().ToArray();

                string sqlText = Kingdee.BOS.Util.StringUtils.GetSqlWithCardinality(ids.Count(), "@spFId", 1);

                // For entries, the table parameter joins on the entry primary key instead of the
                // header key.
                parameter.ExtJoinTables.Add(new ExtJoinTableDescription
                {
                    TableName = sqlText,
                    TableNameAs = "sp",
                    FieldName = "FId",
                    ScourceKey = entryKey
                });

                parameter.SqlParams.Add(new SqlParam("@spFId", KDDbType.udt_inttable, ids.ToArray()));

                DynamicObjectCollection collection = ServiceHelper.GetService<IQueryService>().GetDynamicObjectCollection(this.ReserveContext.Context,
                    parameter);

                // Query rows are keyed by entry id, since EIds here are matched against entry
                // keys.
                var keyValuePairs = collection.ToDictionary(p => Convert.ToInt64(p["EntryId"]));

                foreach (var item in lstBillInfo)
                {
                    DynamicObject billInfo = null;

                    OriBillInfo oriBillInfo = new OriBillInfo();

                    keyValuePairs.TryGetValue(item.EId, out billInfo);

                    if (billInfo != null)
                    {
                        oriBillInfo = this.CreateOriBillInfo(billInfo, businessInfo.GetForm().Id, false);
                    }
                    else
                    {
                        oriBillInfo.FormID = businessInfo.GetForm().Id;

                        DynamicObject entryInfo = null;
                        this.currentDataBillMap.TryGetValue(item.EId, out entryInfo);

                        // On a miss the header is found by climbing from the in-memory entry row,
                        // and that header also supplies BillNo below.
                        billInfo = this.GetHeadData(entryInfo);

                        if (billInfo == null)
                        {
                            oriBillInfo.InterID = "0";
                        }
                        else
                        {
                            oriBillInfo.InterID = billInfo["Id"].ToString();
                        }

                        if (entryInfo == null)
                        {
                            oriBillInfo.EntryID = "0";
                        }
                        else
                        {
                            oriBillInfo.EntryID = entryInfo["Id"].ToString();
                        }
                    }

                    if (billNoField != null)
                    {
                        if (billInfo != null)
                        {
                            oriBillInfo.BillNo = billInfo[billNoField.PropertyName].ToString();
                        }
                        else
                        {
                            oriBillInfo.BillNo = "0";
                        }
                    }

                    dic[item] = oriBillInfo;
                }
            }

            return dic;
        }

        /// <summary>
        /// Fills only FormID, InterID and, for entries, EntryID. A null EntryId becomes an empty
        /// string, and BillNo is left to the caller.
        /// </summary>
        private OriBillInfo CreateOriBillInfo(DynamicObject billInfo, string formId, bool isHead)
        {
            OriBillInfo oriBillInfo = new OriBillInfo();

            oriBillInfo.FormID = formId;

            oriBillInfo.InterID = billInfo["Id"].ToString();

            if (!isHead)
            {
                oriBillInfo.EntryID = billInfo["EntryId"] == null ? "" : billInfo["EntryId"].ToString();
            }

            return oriBillInfo;
        }

        /// <summary>
        /// Returns the identity of one bill or entry. It uses the given data entity, or loads it by
        /// EId through the view service. When nothing is found the returned object is empty, with
        /// FormID still unset.
        /// </summary>
        public OriBillInfo GetBillInfoByTableInfo(TableDefine srcTableInfo, Id billEntryInfo, DynamicObject entryInfo = null)
        {
            OriBillInfo oriBillInfo = new OriBillInfo();

            FormMetadata srcMeta = this.LoadFormMetadata(srcTableInfo.FormId);

            Entity srcEntityInfo = srcMeta.BusinessInfo.GetEntity(srcTableInfo.EntityKey);

            DynamicObject dyEntryinfo = null;

            if (entryInfo != null)
            {
                dyEntryinfo = entryInfo;
            }
            else
            {
                dyEntryinfo = ServiceHelper.GetService<IViewService>().LoadWithCache(this.ReserveContext.Context,
                     new object[] { billEntryInfo.EId }, srcEntityInfo.DynamicObjectType).FirstOrDefault();
            }

            if (dyEntryinfo == null)
            {
                return oriBillInfo;
            }

            DynamicObject headEntityInfo = null;

            oriBillInfo.FormID = srcTableInfo.FormId;

            Field billNoFieldInfo = srcMeta.BusinessInfo.GetBillNoField();

            // Starts empty and is overwritten below only when the form has a bill number field.
            oriBillInfo.BillNo = "";

            if (srcEntityInfo is HeadEntity)
            {
                headEntityInfo = dyEntryinfo;

                // For a head entity the loaded object's primary key is the bill id.
                oriBillInfo.InterID = OrmUtils.GetPrimaryKeyValue(dyEntryinfo).ToString();
            }
            else
            {
                List<string> fields = new List<string>();

                // Selected only when the header has to be queried. Fid is aliased as Id so it
                // reads like a data entity's "Id".
                fields.Add(string.Format("Fid as Id"));

                if (billNoFieldInfo != null)
                {
                    fields.Add(billNoFieldInfo.Key + string.Format(" as {0}", billNoFieldInfo.PropertyName));
                }

                // Climbing from the entry's parent avoids a query when the entry is attached to a
                // loaded bill.
                headEntityInfo = GetHeadData((dyEntryinfo.Parent as DynamicObject));

                if (headEntityInfo == null)
                {
                    // The fallback query filters on the entry key column. For entity "E", pk "P"
                    // and EId 100 the filter is " E_P = 100".
                    headEntityInfo = ServiceHelper.GetService<IQueryService>().GetDynamicObjectCollection(this.ReserveContext.Context, new QueryBuilderParemeter
                    {
                        BusinessInfo = srcMeta.BusinessInfo,
                        SelectItems = SelectorItemInfo.CreateItems(fields.ToArray()),
                        FilterClauseWihtKey = string.Format(" {0}_{1} = {2}", srcEntityInfo.Key, srcEntityInfo.EntryPkFieldName, billEntryInfo.EId)
                    }).FirstOrDefault();
                }

                oriBillInfo.InterID = headEntityInfo["Id"].ToString();

                // For entries, EntryID is the loaded entry's own primary key, while InterID comes
                // from the header.
                oriBillInfo.EntryID = OrmUtils.GetPrimaryKeyValue(dyEntryinfo).ToString();
            }

            if (billNoFieldInfo != null)
            {
                oriBillInfo.BillNo = headEntityInfo[billNoFieldInfo.PropertyName].ToString();
            }

            return oriBillInfo;
        }

        protected List<BusinessFlowConvertInfo> GetConvertDeleteInfoInWb()
        {
            // Builds conversion records for rows in AEDRows.DeleteList, one GetConvetInfo call per
            // row, and skips rows that return null.
            List<BusinessFlowConvertInfo> result = new List<BusinessFlowConvertInfo>();

            if (ListUtils.IsEmpty(this.ReserveContext.AEDRows.DeleteList))
            {
                return result;
            }

            BusinessFlowConvertInfo convertInfo;

            foreach (Row<Id> row in this.ReserveContext.AEDRows.DeleteList)
            {
                convertInfo = GetConvetInfo(row);

                if (convertInfo != null)
                {
                    result.Add(convertInfo);
                }
            }

            if (IsStockBill)
            {
                // Deleted rows of stock bills are filtered by inventory matches, just like the
                // main list.
                result = GetInventoryInfo(result);
            }

            return result;
        }

        /// <summary>
        /// 填充库存信息
        /// </summary>
        /// <returns></returns>
        protected List<BusinessFlowConvertInfo> GetInventoryInfo(List<BusinessFlowConvertInfo> convertRows)
        {
            // OperationId is read from the form options and used as FTRANID in the inventory
            // query.
            string operationId = "";

            this.ReserveContext.FormOption.TryGetVariableValue("OperationId", out operationId);

            if (string.IsNullOrWhiteSpace(operationId))
            {
                // Without an operation id the result is empty, so every record is dropped rather
                // than passed through.
                return new List<BusinessFlowConvertInfo>();
            }

            DynamicObjectCollection dyInventoryCollection = GetInventoryUpdateInfo(operationId, IsRelease());

            if (ListUtils.IsEmpty(dyInventoryCollection))
            {
                return new List<BusinessFlowConvertInfo>();
            }

            // Inventory rows are grouped by source entry id as a string. For example, two rows
            // with FSOURENTRYID 100 form one group with key "100".
            var keyValues = dyInventoryCollection.GroupBy(p => p["FSOURENTRYID"].ToString()).ToDictionary(p => p.Key, k => k);

            List<BusinessFlowConvertInfo> result = new List<BusinessFlowConvertInfo>();

            DynamicObject updateInfo = null;
            IGrouping<string, DynamicObject> groupItems = null;

            foreach (BusinessFlowConvertInfo item in convertRows)
            {
                updateInfo = null;

                groupItems = null;

                if (item.TargetEntity is HeadEntity)
                {
                    // Head-entity targets are looked up by InterID in the same dictionary that is
                    // keyed by FSOURENTRYID.
                    keyValues.TryGetValue(item.TargetBillInfo.InterID, out groupItems);

                    if (ListUtils.IsEmpty(groupItems))
                    {
                        continue;
                    }

                    // Within the group, the first inventory row whose entity key equals the
                    // quantity field's entity is used.
                    updateInfo = groupItems.FirstOrDefault(p => StringUtils.EqualsIgnoreCase(p["FSOURENTITYKEY"].ToString(), this.QtyField.Entity.Key));
                }
                else
                {
                    keyValues.TryGetValue(item.TargetBillInfo.EntryID, out groupItems);

                    if (ListUtils.IsEmpty(groupItems))
                    {
                        continue;
                    }

                    updateInfo = groupItems.FirstOrDefault(p => StringUtils.EqualsIgnoreCase(p["FSOURENTITYKEY"].ToString(), this.QtyField.Entity.Key));
                }

                if (updateInfo != null)
                {
                    // The record is changed in place before being kept, so the caller's objects
                    // also carry the inventory data.
                    item.InventoryInfo.FormID = STK_Inventory;
                    item.InventoryInfo.InterID = updateInfo["FINVENTORYID"].ToString();
                    item.InventoryInfo.EntryID = "";
                    item.InventoryInfo.BillNo = "";
                    item.SupplyOrgId = Convert.ToInt64(updateInfo["FSTOCKORGID"]);
                    item.SecInvQty = Convert.ToDecimal(updateInfo["FUPDATESECQTY"]);
                    // The absolute value is stored, so -3 becomes 3. Release rows come from
                    // FUPDATEBASEQTY<0 and may carry negative quantities.
                    if (item.SecInvQty < 0)
                    {
                        item.SecInvQty = Math.Abs(item.SecInvQty);
                    }
                    // Records without a matching inventory row are not added, so the result can be
                    // shorter than the input.
                    result.Add(item);
                }
            }

            return result;
        }

        /// <summary>
        /// 是否为释放
        /// </summary>
        /// <returns></returns>
        protected virtual bool IsRelease()
        {
            // false selects rows with FUPDATEBASEQTY>0 in GetInventoryUpdateInfo, and an override
            // returning true selects rows below 0.
            return false;
        }

        /// <summary>
        /// 是否为出库
        /// </summary>
        /// <returns></returns>
        protected virtual bool IsOutStock()
        {
            // false makes GetRealSrcBillNode search MrpBills, and true makes it search
            // MrpDemandBills.
            return false;
        }

        /// <summary>
        /// Each of these three hooks is called once per InitProperty run.
        /// </summary>
        protected abstract Field GetQtyField();
        protected abstract bool GetIsStockBill();
        protected abstract string GetPreCondition();

        /// <summary>
        /// 获取库存保留信息表，转换为库存子系统需要的数据结构
        /// </summary>
        /// <returns></returns>
        public DynamicObjectCollection GetInventoryUpdateInfo(string tranId, bool isRlease)
        {
            // Reads the rows for one transaction id from T_STK_INVMINUSCHECK, aliasing bill
            // columns to the FSOUR* names that GetInventoryInfo reads. Rows flagged FISCHARGEOFF
            // '1' are excluded, and the sign of FUPDATEBASEQTY is chosen by isRlease.
            DBService dbService = new DBService();

            StringBuilder sb = new StringBuilder();

            sb.AppendLine(@"select A.FINVENTORYID,A.FBILLFORMID AS FSOURFORMID,A.FBILLENTITYKEY AS FSOURENTITYKEY,");

            sb.AppendLine(@" A.FBILLID AS FSOURBILLID,A.FBILLENTRYID AS FSOURENTRYID,A.FUPSTOCKFLAGKEY,A.FUPDATEBASEQTY,A.FUPDATESECQTY,A.FSTOCKORGID");

            sb.AppendLine(@" FROM T_STK_INVMINUSCHECK A ");

            // Append is used here without a newline, so the following condition starts with a
            // space to keep the SQL separated.
            sb.Append(@" WHERE  FTRANID=@FTRANID AND A.FISCHARGEOFF <> '1'  ");

            if (isRlease)
            {
                sb.AppendLine(@" AND  A.FUPDATEBASEQTY<0 ");
            }
            else
            {
                sb.AppendLine(@" AND  A.FUPDATEBASEQTY>0  ");
            }
            // The transaction id is bound as a parameter rather than formatted into the SQL text.
            return dbService.ExecuteDynamicObject(this.ReserveContext.Context, sb.ToString(), null, null, CommandType.Text,
                new SqlParam("@FTRANID", KDDbType.String, tranId));
        }

        /// <summary>
        /// Climbs the parent chain until it reaches a planning-run document. If none is found, it
        /// returns null.
        /// </summary>
        protected RouteTreeNode GetRealSrcBillNode(RouteTreeNode srcNode)
        {
            // The node itself is checked before its ancestors. For a chain C → B → A where only
            // B's FormId is listed, a call on C returns B.
            List<string> mrpBillItem = new List<string>();

            if (IsOutStock())
            {
                mrpBillItem = MrpDemandBills;
            }
            else
            {
                mrpBillItem = MrpBills;
            }

            // Membership is checked by the FormId of the node's table, not by the node itself.
            TableDefine tableInfo = reader.LoadTableDefine(this.ReserveContext.Context, srcNode.Id.Tbl);

            if (mrpBillItem.Contains(tableInfo.FormId))
            {
                return srcNode;
            }

            RouteTreeNode realSrcNode = null;

            // The recursion ends at a node without a parent, which yields null.
            if (srcNode.ParentNode != null)
            {
                realSrcNode = GetRealSrcBillNode(srcNode.ParentNode);
            }

            return realSrcNode;
        }

        protected FormMetadata LoadFormMetadata(string formId)
        {
            // The cast gives null when the loaded metadata is not a FormMetadata.
            IMetaDataService metaDataService = new MetaDataService();

            FormMetadata formInfo = metaDataService.Load(this.ReserveContext.Context, formId, true) as FormMetadata;

            return formInfo;
        }

        protected List<RouteTreeNode> GetAllNotes()
        {
            // Walks each route tree root depth-first and collects every node. As a side effect it
            // records node and parent pairs in DicTreeNodes, where the first pair stored for a key
            // wins.
            List<RouteTreeNode> result = new List<RouteTreeNode>();

            foreach (KeyValuePair<string, RouteTreeNode> kvp in this.ReserveContext.RouteTrees)
            {
                // Roots are registered only when they themselves have a parent, and the key check
                // prevents Add from throwing on repeated pairs.
                if (kvp.Value.ParentNode != null && !DicTreeNodes.Keys.Contains(kvp.Value.Id.CId + kvp.Value.ParentNode.Id.CId))
                {
                    DicTreeNodes.Add(kvp.Value.Id.CId + kvp.Value.ParentNode.Id.CId, kvp.Value);
                }

                result.Add(kvp.Value);
                result.AddRange(GetNoteByParent(kvp.Value));
            }

            // Distinct removes nodes that are reached through more than one root.
            return result.Distinct().ToList();
        }

        private List<RouteTreeNode> GetNoteByParent(RouteTreeNode parentNode)
        {
            // Recursive pre-order walk: each child is added before its own descendants.
            List<RouteTreeNode> result = new List<RouteTreeNode>();

            if (parentNode.ChildNodes.Count <= 0)
            {
                return result;
            }

            string compareKey;

            foreach (var item in parentNode.ChildNodes)
            {
                if (item.ParentNode != null)
                {
                    // Same key form as in GetAllNotes, so children and roots share one lookup
                    // scheme.
                    compareKey = item.Id.CId + item.ParentNode.Id.CId;

                    if (!DicTreeNodes.Keys.Contains(compareKey))
                    {
                        DicTreeNodes.Add(compareKey, item);
                    }
                }

                result.Add(item);

                result.AddRange(GetNoteByParent(item));
            }

            return result;
        }

        protected DynamicObject GetHeadData(DynamicObject entryData)
        {
            // Null input is returned as is, which lets callers pass a missing map entry straight
            // through.
            if (entryData == null)
            {
                return entryData;
            }

            DynamicObject headEntryInfo = entryData;

            // Climbs to the root. An object with no parent is returned unchanged.
            while (headEntryInfo.Parent != null)
            {
                headEntryInfo = headEntryInfo.Parent as DynamicObject;
            }

            return headEntryInfo;
        }

        protected List<DynamicObject> LoadMrpDataBills()
        {
            // Loads only the FDstFormId and FSrcControlEntity fields through a sub business info,
            // so the cached objects carry just those two properties.
            List<DynamicObject> formInfos = new List<DynamicObject>();

            ViewService viewService = new ViewService();

            FormMetadata formMeta = LoadFormMetadata("MRP_DATAPOLICY");

            var subBusinessInfo = formMeta.BusinessInfo.GetSubBusinessInfo(new List<string> { "FDstFormId", "FSrcControlEntity" });

            // Only policy rows with FSrcFormId 'PLN_MRPCALCBILL' and a control entity of
            // FDemandEntity or FSupplyEntity are loaded.
            formInfos = viewService.LoadFromCache(this.ReserveContext.Context, subBusinessInfo.GetDynamicObjectType(), new QueryBuilderParemeter
            {
                FormId = "MRP_DATAPOLICY",
                FilterClauseWihtKey = $" FSrcFormId='PLN_MRPCALCBILL' and FSrcControlEntity In ('FDemandEntity','FSupplyEntity') "
            }).ToList();

            return formInfos;
        }

        /// <summary>
        /// 校验过滤条件
        /// </summary>
        /// <param name="activeRowData"></param>
        /// <param name="sFormula"></param>
        /// <param name="entityKey"></param>
        /// <returns></returns>
        protected bool ValidateFilterExpression(DynamicObject activeRowData, string sFormula, string entityKey)
        {
            // A null or empty formula counts as satisfied. Otherwise the formula is evaluated
            // against the row using the target business info and the given entity key.
            bool result = true;

            if (sFormula != null && sFormula.Length > 0)
            {
                // The function library is fetched anew on every call that has a formula, once per
                // row in the row filter loop.
                FunctionManage functionLib = this.GetFunctionLib();

                result = ConditionParser.VerifyExpression(activeRowData, this.ReserveContext.TargetBusinessInfo, entityKey,
                    this.ReserveContext.Context, sFormula, functionLib);
            }

            return result;
        }

        protected FunctionManage GetFunctionLib()
        {
            // Obtains the function library for the current context through the service helper.
            IFunctionService service = ServiceHelper.GetService<IFunctionService>();

            FunctionManage functionLib = service.GetFunctionLib(this.ReserveContext.Context);

            return functionLib;
        }
    }
}
