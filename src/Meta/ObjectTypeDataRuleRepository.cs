/*
 * Narrows an object-type query by the current user's data rules for the three forms BOS_IDE,
 * BOS_Note and BOS_DevReport. PrepareQueryBuilderByDataRule picks which of those forms appear in
 * the caller's list, and GetDataRuleFilterString loads each form's data rule through the
 * permission service. The PK helpers turn that rule into the permitted object-type IDs, and
 * PrepareQueryBuilder turns those IDs into a SQL clause that restricts only that form's own rows.
 * The clauses are ANDed into the caller's FilterClauseWihtKey and SqlParams. Temporary tables made
 * for long ID lists are kept in _temporaryTableList and dropped by Dispose, so the repository
 * should be disposed once the query has run.
 */
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.QueryElement;
using Kingdee.BOS.Core.Permission.Objects;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Kingdee.BOS.App.Data;


namespace Kingdee.BOS.App.Core.Meta
{
    internal class ObjectTypeDataRuleRepository : IDisposable
    {
        /// <summary>
        /// Context passed to every metadata load, permission lookup, database query and
        /// temporary-table call in this class.
        /// </summary>
        private readonly Context QueryCtx;

        // 会话内扩展综合查询中才允许应用的临时表列表
        private readonly List<string> _temporaryTableList;

        /// <summary>
        /// 扩展查询数据规则仓库
        /// 注:只添加数据规则,不使用当前上下文的权限控制
        /// </summary>
        /// <param name="ctx"></param>
        public ObjectTypeDataRuleRepository(Context ctx)
        {
            this.QueryCtx = ctx;
            // Starts empty; CreateTemporaryTableAndInsertData appends each table it creates, and
            // Dispose drops whatever is listed.
            this._temporaryTableList = new List<string>();
        }

        /// <summary>
        /// Adds data-rule restrictions to param for whichever of the three supported forms occur in
        /// formIdList. Other IDs are ignored, and a null or empty list leaves param untouched.
        /// </summary>
        public void PrepareQueryBuilderByDataRule(QueryBuilderParemeter param, List<string> formIdList)
        {
            if (formIdList == null || formIdList.Count <= 0)
            {
                return;
            }
            var bosIde = "BOS_IDE";
            var bosNote = "BOS_Note";
            var bosDevReort = "BOS_DevReport";

            List<string> needAppDataRuleFormList = new List<string>() { bosIde, bosNote, bosDevReort };

            StringBuilder filterBuilder = new StringBuilder();

            foreach (string formId in formIdList)
            {
                // Once all three supported forms have been handled, the remaining IDs cannot add
                // anything, so the loop stops early.
                if (needAppDataRuleFormList.Count == 0)
                {
                    break;
                }
                if (needAppDataRuleFormList.Contains(formId))
                {
                    this.GetDataRuleFilterString(param, formId, filterBuilder);
                    // Removing the handled form keeps a repeated entry from adding the same clause
                    // and the same parameter names a second time.
                    needAppDataRuleFormList.Remove(formId);
                }
            }
            // Each form's clause restricts only rows of that form's own model types, so ANDing
            // them leaves the other forms' rows to their own clauses; if no clause was produced,
            // the existing filter is kept as is.
            if (filterBuilder.Length > 0)
            {
                param.FilterClauseWihtKey = StringUtils.JoinFilterString(param.FilterClauseWihtKey,
                    filterBuilder.ToString(), "AND");
            }
        }

        /// <summary>
        /// 获取当前用户，指定元数据的数据规则
        /// 数据规则主要包括：权限设置界面配置的数据规则、字段权限、我负责的、我创建的等
        /// </summary>
        /// <param name="param"></param>
        /// <param name="formId"></param>
        /// <param name="filterBuiledr"></param>
        private void GetDataRuleFilterString(QueryBuilderParemeter param, string formId, StringBuilder filterBuiledr)
        {
            IMetaDataService service = new MetaDataService();
            // The form's BusinessInfo supplies the form ID and field information for the data rule
            // request below.
            FormMetadata metadata = (FormMetadata)service.Load(this.QueryCtx, formId, true);

            // 设置数据规则参数
            DataRuleFilterParamenter dataRuleParam = new DataRuleFilterParamenter(metadata.BusinessInfo.GetForm().Id, DataRuleFilterVersion.DEFAULT)
            {
                PermissionItemId = "6e44119a58cb4a8e86f6c385e14a17ad",
                BusinessInfo = metadata.BusinessInfo,
                IsLookUp = false,
                IsSupportSqlParam = false,
                CustomParams = null
            };
            IPermissionService permissionService = ServiceFactory.GetPermissionService(this.QueryCtx);
            // 获取数据规则
            DataRuleFilterObject dataRuleFilter = permissionService.LoadDataRuleFilter(this.QueryCtx, dataRuleParam);

            // 没有返回数据，或者过滤条件为空字符串
            if (dataRuleFilter == null || ObjectUtils.IsNullOrEmptyOrWhiteSpace(dataRuleFilter.FilterString))
            {
                return;
            }
            // 只处理BOS_IDE/BOS_Note/BOS_DevReport的数据权限
            if (formId == "BOS_IDE")
            {
                // BOS_IDE needs the expanded ID set that also covers derived object types; the
                // other two forms use the plain ID list.
                string[] pkArray = this.GetBosIdePkByFilterString(dataRuleFilter.FilterString);
                PrepareQueryBuilder(param, formId, pkArray, filterBuiledr);
            }
            else if (formId == "BOS_DevReport")
            {
                string[] pkArray = GetPkByFilterString(formId, dataRuleFilter.FilterString);
                PrepareQueryBuilder(param, formId, pkArray, filterBuiledr);
            }
            else if(formId=="BOS_Note")
            {
                string[] pkArray = GetPkByFilterString(formId, dataRuleFilter.FilterString);
                PrepareQueryBuilder(param, formId, pkArray, filterBuiledr);
            }
        }

        /// <summary>
        /// 将过滤数据准备(SQL语句)
        /// </summary>
        /// <param name="param"></param>
        /// <param name="pkArray"></param>
        /// <param name="filterBuiledr"></param>
        private void PrepareQueryBuilder(QueryBuilderParemeter param, string formId, string[] pkArray, StringBuilder filterBuiledr)
        {
            // With no permitted IDs, the clause keeps only rows outside this form's domain, which
            // hides all of the form's own rows.
            if (pkArray == null || pkArray.Length == 0)
            {
                if (filterBuiledr.Length > 0)
                {
                    filterBuiledr.Append(" AND ");
                }
                filterBuiledr.Append(this.GetNotDomainFilterString(formId));
            }
            else if (pkArray.Length == 1)
            {
                if (filterBuiledr.Length > 0)
                {
                    filterBuiledr.Append(" AND ");
                }
                string singleParamName = string.Format("@{0}_FID", formId);
                filterBuiledr.AppendFormat("({0} OR FID = {1})", this.GetNotDomainFilterString(formId), singleParamName);
                param.SqlParams.Add(new SqlParam(singleParamName, KDDbType.AnsiString, pkArray[0]));
            }
            else
            {
                // Alias for the ID source inside the EXISTS subquery, made unique per form for the
                // same reason as the parameter names.
                string tableAlias = string.Format("TMP_{0}", formId);
                // Fewer than 500 IDs are passed as one table-valued parameter; 500 or more go
                // through a temporary table instead.
                if (pkArray.Length < 500) // 以目前对象元数据的个数，最大数值在8000个左右，可以使用IN操作，暂定500个
                {
                    string paramName = string.Format("@{0}_FID", formId);
                    // The result of GetSqlWithCardinality is the row source of the EXISTS
                    // subquery, whose FID is matched against the head table alias from
                    // param.BusinessInfo.
                    string paramSql = StringUtils.GetSqlWithCardinality(pkArray.Length, paramName, 2, true);
                    if (filterBuiledr.Length > 0)
                    {
                        filterBuiledr.Append(" AND ");
                    }
                    filterBuiledr.AppendFormat("({2} OR EXISTS (SELECT 1 FROM {0} {3} WHERE {3}.FID = {1}.FID))",
                        paramSql,
                        param.BusinessInfo.GetQueryInfo().GetEntityTable("FBillHead").TableNameAs, this.GetNotDomainFilterString(formId), tableAlias);
                    param.SqlParams.Add(new SqlParam(paramName, KDDbType.udt_varchartable, pkArray));
                }
                else
                {
                    // The temporary table is created and filled immediately, so it exists when the
                    // query runs and stays until Dispose drops it.
                    string tableName = this.CreateTemporaryTableAndInsertData(pkArray);
                    if (filterBuiledr.Length > 0)
                    {
                        filterBuiledr.Append(" AND ");
                    }
                    filterBuiledr.AppendFormat("({2} OR EXISTS (SELECT 1 FROM {0} {3} WHERE {3}.FID = {1}.FID))",
                        tableName,
                        param.BusinessInfo.GetQueryInfo().GetEntityTable("FBillHead").TableNameAs, this.GetNotDomainFilterString(formId), tableAlias);
                }
            }
        }

        /// <summary>
        /// 将过滤数据放进临时表
        /// </summary>
        /// <param name="pkArray"></param>
        private string CreateTemporaryTableAndInsertData(string[] pkArray)
        {
            // The name is recorded before any row is inserted, so Dispose still passes it for
            // deletion if the bulk insert throws.
            string tableName = TemporaryTableUtil.CreateTemporaryTableName(QueryCtx);
            this._temporaryTableList.Add(tableName);
            // One row per permitted ID in a single string FID column, matching the varchar(50) FID
            // column of the CREATE statement below.
            DataTable dt = new DataTable();
            dt.TableName = tableName;
            dt.Columns.Add("FID", typeof(string));
            foreach (string id in pkArray)
            {
                DataRow row = dt.NewRow();
                row.BeginEdit();
                row["FID"] = id;
                row.EndEdit();
                dt.Rows.Add(row);
            }

            string sql = string.Format("create table {0} (FID varchar(50) DEFAULT('') NOT NULL)", tableName);

            using (SessionScope scope = new SessionScope())
            {
                DBUtils.BulkInserts(QueryCtx, "", sql, dt);
            }
            return tableName;
        }

        /// <summary>
        /// 获取领域模型的过滤条件
        /// </summary>
        /// <returns></returns>
        private string GetDomainFilterString(string formId)
        {
            // Filter selecting the rows that belong to a form. BOS_IDE owns every model type
            // except the print-template and report-template types, while BOS_Note and
            // BOS_DevReport each own one type. An unknown form gets null.
            switch (formId)
            {
                // 元数据 && 插件 && 插件分组
                case "BOS_IDE":
                    return string.Format("(FModelTypeId <> {0} AND FModelTypeId <> {1})", (int)ObjectTypeDomain.NotePrint, (int)ObjectTypeDomain.DevReport);
                // 套打模板
                case "BOS_Note":
                    return string.Format("FModelTypeId = {0} ", (int)ObjectTypeDomain.NotePrint);
                // 报表模板
                case "BOS_DevReport":
                    return string.Format("FModelTypeId = {0} ", (int)ObjectTypeDomain.DevReport);
                default:
                    return null;
            }
        }

        /// <summary>
        /// 获取领域模型不在范围的过滤条件
        /// </summary>
        /// <returns></returns>
        private string GetNotDomainFilterString(string formId)
        {
            // Exact complement of GetDomainFilterString for the same form, so 'not-domain OR FID
            // permitted' hides only the unpermitted rows of that form. An unknown form gets null.
            switch (formId)
            {
                // 元数据 BOS_IDE,套打模板 BOS_Note,报表模板 BOS_DevReport
                case "BOS_IDE":
                    return string.Format("FModelTypeId IN ({0},{1})", (int)ObjectTypeDomain.NotePrint, (int)ObjectTypeDomain.DevReport);
                case "BOS_Note":
                    // 套打模板
                    return string.Format("FModelTypeId <> {0} ", (int)ObjectTypeDomain.NotePrint);
                case "BOS_DevReport":
                    // 报表模板
                    return string.Format("FModelTypeId <> {0} ", (int)ObjectTypeDomain.DevReport);

                default:
                    return null;
            }
        }

        /// <summary>
        /// 通过对象类型的过滤条件获取主键数组
        /// </summary>
        /// <param name="filterString"></param>
        /// <returns></returns>
        private string[] GetBosIdePkByFilterString(string filterString)
        {
            // Combines the BOS_IDE domain filter with the data rule, so only permitted rows of
            // that domain are loaded.
            string id = this.GetDomainFilterString("BOS_IDE");
            string newFilter = StringUtils.JoinFilterString(id, filterString, "AND");
            List<SelectorItemInfo> itemList = SelectorItemInfo.CreateItems("ID");
            DynamicObject[] objs = new BusinessDataReader(this.QueryCtx)
                                            .Load("BOS_ObjectType", itemList, OQLFilter.CreateHeadEntityFilter(newFilter));

            string tbName = "T_META_OBJECTTYPE";
            // All object type rows of model type 100 or 400 are read, regardless of the data rule,
            // to build the derivation links used below.
            string strSql = string.Format(@"select FID,FBaseObjectID,fdevtype from {0} where FModelTypeId=100 or FModelTypeId=400", tbName);
            List<MetaDataNode> lstObjectTypes = DBUtils.ExecuteEnumerable(this.QueryCtx, strSql, CommandType.Text)
                                                         .Select(p => new MetaDataNode()
                                                         {
                                                         Id = DBReaderUtils.GetValue<string>(p, "FID"),
                                                         BaseObjectId = DBReaderUtils.GetValue<string>(p, "FBaseObjectID") == null ? "" : DBReaderUtils.GetValue<string>(p, "FBaseObjectID"),
                                                         DevType = DBReaderUtils.GetValue<int>(p, "fdevtype")
                                                         }).ToList();//取到表单和列表实体类，拆出相应的属性

            // Rows are looked up by ID. Rows with DevType 2 and a base object ID are also grouped
            // under that base ID. Both maps compare IDs case-insensitively.
            Dictionary<string, MetaDataNode> allTypeObject = new Dictionary<string, MetaDataNode>(StringComparer.OrdinalIgnoreCase);
            Dictionary<string, List<MetaDataNode>> cusTypeObjectGourp = new Dictionary<string, List<MetaDataNode>>(StringComparer.OrdinalIgnoreCase);
            foreach (var item in lstObjectTypes)
            {
                if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(item.Id))
                {
                    allTypeObject[item.Id] = item;
                }

                if (item.DevType == 2 && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(item.BaseObjectId))
                {
                    if (!cusTypeObjectGourp.ContainsKey(item.BaseObjectId))
                    {
                        cusTypeObjectGourp[item.BaseObjectId] = new List<MetaDataNode>();
                    }
                    cusTypeObjectGourp[item.BaseObjectId].Add(item);
                }
            }
            HashSet<string> allPks = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            Queue<string> needLoadChildQueue = new Queue<string>();
            // Permitted IDs that occur in the lookup are queued so their derived rows can be
            // added; other IDs are taken as they are.
            foreach (DynamicObject obj in objs)
            {
                if (obj != null)
                {
                    string pk = ObjectUtils.Object2String(obj["ID"]);
                    if (allTypeObject.ContainsKey(pk))
                    {
                        needLoadChildQueue.Enqueue(pk);
                    }
                    else
                    {
                        allPks.Add(pk);
                    }

                }
            }
            // Breadth-first walk in which each dequeued ID not yet in allPks is added and its
            // derived rows are queued, so chains of any depth are covered and an ID reached twice
            // is expanded once. Example: if A is permitted, B has DevType 2 and base A, and C has
            // DevType 2 and base B, the result is {A, B, C}.
            while (needLoadChildQueue.Count > 0)
            {
                string pk = needLoadChildQueue.Dequeue();
                if (!allPks.Contains(pk))
                {
                    allPks.Add(pk);
                    if (cusTypeObjectGourp.ContainsKey(pk))
                    {
                        cusTypeObjectGourp[pk].ForEach(x =>
                        {
                            if (x != null)
                            {
                                needLoadChildQueue.Enqueue(x.Id);
                            }
                        });
                    }
                }
            }
            return allPks.ToArray();
        }

        /// <summary>
        /// 获取符合过滤器条件的主键
        /// </summary>
        /// <param name="formId"></param>
        /// <param name="customFilterString"></param>
        /// <returns></returns>
        private string[] GetPkByFilterString(string formId, string customFilterString)
        {
            // Same combination of domain filter and data rule as for BOS_IDE, but without
            // expanding derived rows.
            string domainFilter = this.GetDomainFilterString(formId);
            // 用户自定义权限过滤 + 领域含义过滤条件
            string newFilter = StringUtils.JoinFilterString(domainFilter, customFilterString, "AND");

            List<SelectorItemInfo> itemList = SelectorItemInfo.CreateItems("ID");
            DynamicObject[] objs = new BusinessDataReader(this.QueryCtx)
                                            .Load("BOS_ObjectType", itemList, OQLFilter.CreateHeadEntityFilter(newFilter));

            // Duplicates are dropped case-insensitively, so 'abc' and 'ABC' yield one entry.
            HashSet<string> allPks = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            //过滤掉重复主键
            foreach (DynamicObject obj in objs)
            {
                if (obj != null)
                {
                    string pk = ObjectUtils.Object2String(obj["ID"]);
                    allPks.Add(pk);
                }
            }

            return allPks.ToArray();
        }

        #region IDisposable 成员
        /// <summary>
        /// 释放
        /// </summary>
        public void Dispose()
        {
            // Nothing to drop when every clause used parameters only.
            if (this._temporaryTableList == null || this._temporaryTableList.Count <= 0)
            {
                return;
            }

            TemporaryTableUtil.DeleteTemporaryTableName(QueryCtx, this._temporaryTableList.ToArray());
        }
        #endregion
    }
}
