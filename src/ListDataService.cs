/*
 * Reads database rows for list screens and shapes them for callers. The GetData overloads run
 * plain or parameterized SQL inside a ReadOnlyDBScope. When a DynamicObjectType is supplied, they
 * run the rows through CachedLoadReferenceObjectManager.Load before returning them. The paging
 * overloads turn a table name and a row range into a windowed SELECT, and the count helpers funnel
 * through GetFCount, which reads a single "fcount" column. Tree methods query group or base-data
 * tables, build TreeNode lists whose text follows the sort and display settings, and link children
 * to parents in memory. GetListRowCount assembles a list view, a model and helper services by type
 * name through reflection, then calls Initialize, LoadData and GetRowCount in that order.
 */
namespace Kingdee.BOS.App.Core
{
    using Kingdee.BOS;
    using Kingdee.BOS.App;
    using Kingdee.BOS.App.Core.Query;
    using Kingdee.BOS.App.Data;
    using Kingdee.BOS.App.EnvironmentDetect;
    using Kingdee.BOS.Contracts;
    using Kingdee.BOS.Core;
    using Kingdee.BOS.Core.CommonFilter;
    using Kingdee.BOS.Core.DynamicForm;
    using Kingdee.BOS.Core.DynamicForm.PlugIn;
    using Kingdee.BOS.Core.Enums;
    using Kingdee.BOS.Core.List;
    using Kingdee.BOS.Core.List.PlugIn;
    using Kingdee.BOS.Core.ListFilter;
    using Kingdee.BOS.Core.Metadata;
    using Kingdee.BOS.Core.Metadata.EntityElement;
    using Kingdee.BOS.Core.Metadata.FieldElement;
    using Kingdee.BOS.Core.Metadata.FormElement;
    using Kingdee.BOS.Core.Objects;
    using Kingdee.BOS.Core.Objects.BaseData;
    using Kingdee.BOS.Core.SqlBuilder;
    using Kingdee.BOS.Orm;
    using Kingdee.BOS.Orm.DataEntity;
    using Kingdee.BOS.Orm.Drivers;
    using Kingdee.BOS.Orm.Metadata;
    using Kingdee.BOS.Orm.Metadata.DataEntity;
    using Kingdee.BOS.Resource;
    using Kingdee.BOS.Util;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// Implementation of IListDataServices with no fields; each method creates and disposes its own
    /// scopes and readers, so calls do not share state.
    /// </summary>
    public class ListDataService : IListDataServices
    {
        /// <summary>
        /// Runs the caller's SQL text with no parameters and no row type, so rows come back as
        /// untyped DynamicObjects; the scope is disposed as the method returns.
        /// </summary>
        public DynamicObjectCollection GetData(Context ctx, string sql)
        {
            using (ReadOnlyDBScope scope = new ReadOnlyDBScope())
            {
                return DBUtils.ExecuteDynamicObject(ctx, sql, null, null, CommandType.Text);
            }
        }

        public DynamicObjectCollection GetData(Context ctx, string sql, List<SqlParam> sqlParams)
        {
            using (ReadOnlyDBScope scope = new ReadOnlyDBScope())
            {
                // A null or empty parameter list falls back to the parameterless call instead of
                // binding an empty array.
                if ((sqlParams != null) && (sqlParams.Count > 0))
                {
                    return DBUtils.ExecuteDynamicObject(ctx, sql, null, null, CommandType.Text, sqlParams.ToArray());
                }
                return DBUtils.ExecuteDynamicObject(ctx, sql, null, null, CommandType.Text);
            }
        }

        public DynamicObjectCollection GetData(Context ctx, string sql, DynamicObjectType dt)
        {
            using (new ReadOnlyDBScope())
            {
                // Rows are typed as dt when it is given; a null dt skips the Load step below
                // entirely.
                DynamicObjectCollection rows = DBUtils.ExecuteDynamicObject(ctx, sql, dt, null, CommandType.Text);
                if (dt != (DynamicObjectType)null)
                {
                    // Load runs over an array built from the rows, with false as the fourth
                    // constructor argument; IsUseLocalCache is left as constructed here, unlike
                    // the overloads below, which set it.
                    new CachedLoadReferenceObjectManager(ctx, dt, new OLEDbDriver(ctx), false).Load(rows.ToArray<DynamicObject>());
                }
                return rows;
            }
        }

        public DynamicObjectCollection GetData(Context ctx, string sql, DynamicObjectType dt, List<SqlParam> sqlParams)
        {
            // Same as the five-argument overload with isUseLocalCache set to true.
            return this.GetData(ctx, sql, dt, sqlParams, true);
        }

        public DynamicObjectCollection GetData(Context ctx, string sql, DynamicObjectType dt, List<SqlParam> sqlParams, bool isUseLocalCache)
        {
            using (new ReadOnlyDBScope())
            {
                DynamicObjectCollection rows;
                // Parameters are bound only when present, and reference loading happens only when
                // dt is non-null; the two choices are independent.
                if ((sqlParams != null) && (sqlParams.Count > 0))
                {
                    rows = DBUtils.ExecuteDynamicObject(ctx, sql, dt, null, CommandType.Text, sqlParams.ToArray());
                }
                else
                {
                    rows = DBUtils.ExecuteDynamicObject(ctx, sql, dt, null, CommandType.Text);
                }
                if (dt != (DynamicObjectType)null)
                {
                    // isUseLocalCache is passed straight through to the manager before Load runs,
                    // so it governs this one load only.
                    new CachedLoadReferenceObjectManager(ctx, dt, new OLEDbDriver(ctx), false) { IsUseLocalCache = isUseLocalCache }.Load(rows.ToArray<DynamicObject>());
                }
                return rows;
            }
        }

        public DynamicObjectCollection GetData(Context ctx, string tableName, int startRow, int endRow, string orderInfo = null)
        {
            // Forwards with no parameters and a null row type, so rows come back untyped and no
            // Load step runs.
            return this.GetData(ctx, tableName, startRow, endRow, null, orderInfo);
        }

        public DynamicObjectCollection GetData(Context ctx, List<SqlParam> sqlParams, string tableName, int startRow, int endRow, string orderInfo = null)
        {
            // Forwards the parameters with a null row type, so the rows are returned as read.
            return this.GetData(ctx, sqlParams, tableName, startRow, endRow, null, orderInfo);
        }

        public DynamicObjectCollection GetData(Context ctx, string tableName, int startRow, int endRow, DynamicObjectType dt, string orderInfo = null)
        {
            // Forwards with isUseLocalCache true.
            return this.GetData(ctx, tableName, startRow, endRow, dt, orderInfo, true);
        }

        /// <summary>
        /// Pages a table. With orderInfo, rows are numbered by row_number over that ORDER BY and
        /// the inclusive window num BETWEEN startRow AND endRow is returned. Each row carries an
        /// extra num column. For example, orderInfo "FNumber" with startRow 11 and endRow 20 yields
        /// the 11th to 20th rows by FNumber. Without orderInfo, the table must have an fidentityid
        /// column, and the same range is applied to it directly, so gaps in fidentityid return
        /// fewer rows.
        /// </summary>
        public DynamicObjectCollection GetData(Context ctx, string tableName, int startRow, int endRow, DynamicObjectType dt, string orderInfo, bool isUseLocalCache)
        {
            string sql;
            using (new ReadOnlyDBScope())
            {
                if (!string.IsNullOrEmpty(orderInfo))
                {
                    // tableName is used both as the source and as the qualifier in tableName.*, so
                    // it must be a name that can qualify its own columns, not an arbitrary
                    // subquery.
                    sql = "SELECT * FROM (SELECT row_number() over (ORDER BY " + orderInfo + ") as num, " + tableName + ".* FROM " + tableName + ") orderTable WHERE num BETWEEN " + startRow + " AND " + endRow;
                }
                else
                {
                    // 11 to 20 here means fidentityid values 11 through 20, not the 11th to 20th
                    // rows in any order.
                    sql = string.Format("SELECT * FROM {0} WHERE fidentityid BETWEEN {1} AND {2}", tableName, startRow, endRow);
                }
                DynamicObjectCollection rows = DBUtils.ExecuteDynamicObject(ctx, sql, dt, null, CommandType.Text);
                // Same optional reference loading as the SQL-text overloads, applied to the page
                // just read.
                if (dt != (DynamicObjectType)null)
                {
                    OLEDbDriver db = new OLEDbDriver(ctx);
                    new CachedLoadReferenceObjectManager(ctx, dt, db, false) { IsUseLocalCache = isUseLocalCache }.Load(rows.ToArray<DynamicObject>());
                }
                return rows;
            }
        }

        public DynamicObjectCollection GetData(Context ctx, List<SqlParam> sqlParams, string tableName, int startRow, int endRow, DynamicObjectType dt, string orderInfo = null)
        {
            // Forwards with isUseLocalCache true.
            return this.GetData(ctx, sqlParams, tableName, startRow, endRow, dt, orderInfo, true);
        }

        public DynamicObjectCollection GetData(Context ctx, List<SqlParam> sqlParams, string tableName, int startRow, int endRow, DynamicObjectType dt, string orderInfo, bool isUseLocalCache)
        {
            string sql;
            using (new ReadOnlyDBScope())
            {
                DynamicObjectCollection rows;
                if (!string.IsNullOrEmpty(orderInfo))
                {
                    sql = "SELECT * FROM (SELECT row_number() over (ORDER BY " + orderInfo + ") as num, " + tableName + ".* FROM " + tableName + ") orderTable WHERE num BETWEEN " + startRow + " AND " + endRow;
                }
                else
                {
                    sql = string.Format("SELECT * FROM {0} WHERE fidentityid BETWEEN {1} AND {2}", tableName, startRow, endRow);
                }
                if ((sqlParams != null) && (sqlParams.Count > 0))
                {
                    rows = DBUtils.ExecuteDynamicObject(ctx, sql, dt, null, CommandType.Text, sqlParams.ToArray());
                }
                else
                {
                    rows = DBUtils.ExecuteDynamicObject(ctx, sql, dt, null, CommandType.Text);
                }
                if (dt != (DynamicObjectType)null)
                {
                    OLEDbDriver db = new OLEDbDriver(ctx);
                    new CachedLoadReferenceObjectManager(ctx, dt, db, false) { IsUseLocalCache = isUseLocalCache }.Load(rows.ToArray<DynamicObject>());
                }
                return rows;
            }
        }

        public int GetRowCount(Context ctx, string tableName)
        {
            // Counts every row of tableName; the alias fcount is what GetFCount reads back.
            return this.GetFCount(ctx, "SELECT Count(1) as fcount FROM " + tableName);
        }

        /// <summary>
        /// Runs the caller's whole statement as a scalar and returns it as an int; no parameters
        /// are bound, so the statement must be complete as given.
        /// </summary>
        public int GetAllRecordsCount(Context ctx, string sSQL)
        {
            return DBUtils.ExecuteScalar<int>(ctx, sSQL, 0, new SqlParam[0]);
        }

        public int GetAllRecordsCount(Context ctx, string sSQL, List<SqlParam> sqlParams)
        {
            // Parameters are passed only when the list has entries; otherwise an empty array is
            // used.
            if ((sqlParams != null) && (sqlParams.Count > 0))
            {
                return DBUtils.ExecuteScalar<int>(ctx, sSQL, 0, sqlParams.ToArray());
            }
            return DBUtils.ExecuteScalar<int>(ctx, sSQL, 0, new SqlParam[0]);
        }

        /// <summary>
        /// Wraps the plain row count in a dictionary with the single key "totalrowcount". The
        /// nested GetFCount opens its own ReadOnlyDBScope inside this one.
        /// </summary>
        public Dictionary<string, int> GetRowCount(Context ctx, string tableName, string pk)
        {
            using (new ReadOnlyDBScope())
            {
                return new Dictionary<string, int> { { "totalrowcount", this.GetRowCount(ctx, tableName) } };
            }
        }

        /// <summary>
        /// Counts distinct values of pk rather than rows; for example, five rows sharing two pk
        /// values give 2.
        /// </summary>
        private int GetRowCountOfPK(Context ctx, string tableName, string pk)
        {
            return this.GetFCount(ctx, "SELECT COUNT(DISTINCT " + pk + ") as fcount FROM " + tableName);
        }

        /// <summary>
        /// Reads only the first row and only the column named fcount; an empty result leaves the
        /// count at 0. Every SQL passed here therefore aliases its count as fcount.
        /// </summary>
        private int GetFCount(Context ctx, string sql)
        {
            int result;
            using (new ReadOnlyDBScope())
            {
                int count = 0;
                using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql))
                {
                    if (reader.Read())
                    {
                        count = DBReaderUtils.GetValue<int>(reader, "fcount");
                    }
                    reader.Close();
                }
                result = count;
            }
            return result;
        }

        public DynamicObjectCollection GetGroupInfo(Context ctx, string tableName, string groupRows)
        {
            // GROUP BY and ORDER BY reuse the same groupRows list, giving one row per distinct
            // combination plus its groupCount, sorted by those columns; for example, groupRows
            // "FDeptId" gives one row per department id with its count.
            string sql = "SELECT " + groupRows + ", count(*) as groupCount FROM " + tableName + " group by " + groupRows + " ORDER BY " + groupRows;
            return this.GetData(ctx, sql);
        }

        public bool DropTable(Context ctx, string tableName)
        {
            // The name is handed to TemporaryTableUtil.DeleteTemporaryTableName, and true is
            // returned without a result check. TryDropTable forwards here, so the two behave
            // identically.
            TemporaryTableUtil.DeleteTemporaryTableName(ctx, new string[] { tableName });
            return true;
        }

        public bool TryDropTable(Context ctx, string tableName)
        {
            return this.DropTable(ctx, tableName);
        }

        public bool TryDropAllTable(Context ctx, List<string> tableNames)
        {
            // Forwards to DropAllTable, so it behaves identically.
            return this.DropAllTable(ctx, tableNames);
        }

        public bool DropAllTable(Context ctx, List<string> tableNames)
        {
            // tableNames must be non-null, since ToArray is called on it directly.
            TemporaryTableUtil.DeleteTemporaryTableName(ctx, tableNames.ToArray());
            return true;
        }

        public bool ExecuteBatch(Context ctx, List<string> sqlArray)
        {
            bool result;
            using (new ReadOnlyDBScope())
            {
                // Sends the whole list to DBUtils.ExecuteBatch with 1 as the third argument; true
                // is returned whenever no exception escapes.
                DBUtils.ExecuteBatch(ctx, sqlArray, 1);
                result = true;
            }
            return result;
        }

        public List<TreeNode> GetGroupNodes(Context ctx, string groupId, string filter, GroupField groupField)
        {
            // Unpacks the table name, sort type and display type from groupField. The casts assume
            // its SortType and DisplayType values line up with the GroupField enums.
            return this.GetGroupTreeNodes(ctx, groupId, groupField.TableName, filter, (GroupField.GroupFieldSortType)groupField.SortType, (GroupField.GroupFieldDisplayType)groupField.DisplayType);
        }

        /// <summary>
        /// Builds a group tree. It reads the rows of tableName matching filter and groupId, joined
        /// to the matching _L table for the user's locale, and turns each row into a TreeNode keyed
        /// by FID. It then finds which loaded nodes are parents of any row in the table, and
        /// attaches each node either to its parent or to the root list.
        /// </summary>
        private List<TreeNode> GetGroupTreeNodes(Context ctx, string groupId, string tableName, string filter, GroupField.GroupFieldSortType sortType, GroupField.GroupFieldDisplayType displayType)
        {
            List<TreeNode> result;
            List<TreeNode> rootNodes;
            using (new ReadOnlyDBScope())
            {
                rootNodes = new List<TreeNode>();
                Dictionary<string, TreeNode> nodesById = new Dictionary<string, TreeNode>();
                StringBuilder builder = new StringBuilder();
                // An empty filter returns an empty tree rather than reading the whole group table.
                if (string.IsNullOrEmpty(filter))
                {
                    return rootNodes;
                }
                // OrderDefine and any sort type not listed below keep this number-first default
                // ordering.
                string orderBy = "ORDER BY a.FNumber,a.FParentId, b.FName";
                switch (sortType)
                {
                    case GroupField.GroupFieldSortType.Id:
                        orderBy = "ORDER BY a.FParentId,a.FId";
                        break;

                    case GroupField.GroupFieldSortType.Number:
                        orderBy = "ORDER BY a.FParentId,a.FNumber";
                        break;

                    case GroupField.GroupFieldSortType.Name:
                        orderBy = "ORDER BY a.FParentId,b.FName";
                        break;
                }
                builder.Append("SELECT a.FId, a.FParentId, a.FNumber, b.FName ");
                // The LEFT JOIN keeps groups that have no name row for the user's LCID; their
                // FName is then read without a name value.
                builder.Append(string.Format(" FROM {0} a LEFT JOIN {0}_L b ON (a.FID = b.FID AND b.FLocaleId = @LCID) ", tableName));
                // filter is inserted as a raw predicate and must reference columns through alias a
                // or b.
                builder.Append(string.Format(" WHERE {0} AND a.fgroupid = @GroupId {1}", filter, orderBy));
                List<SqlParam> paramList = new List<SqlParam>();
                paramList.Add(new SqlParam("@LCID", DbType.Int32, ctx.UserLocale.LCID));
                paramList.Add(new SqlParam("@GroupId", DbType.AnsiString, groupId));
                using (IDataReader reader = DBUtils.ExecuteReader(ctx, builder.ToString(), paramList))
                {
                    while (reader.Read())
                    {
                        // Ids are read as int and then turned into strings, so FID 5 becomes "5".
                        // The parentid strings compared against these keys later must use the same
                        // form.
                        TreeNode node = new TreeNode {
                            id = DBReaderUtils.GetValue<int>(reader, "FID").ToString()
                        };
                        // IDAndName and any unknown display type produce "number(name)", for
                        // example "01(Raw Materials)"; Name and Number each show a single column.
                        switch (displayType)
                        {
                            case GroupField.GroupFieldDisplayType.IDAndName:
                                node.text = string.Format("{0}({1})", DBReaderUtils.GetValue<string>(reader, "FNumber"), DBReaderUtils.GetValue<string>(reader, "FName"));
                                break;

                            case GroupField.GroupFieldDisplayType.Name:
                                node.text = DBReaderUtils.GetValue<string>(reader, "FName");
                                break;

                            case GroupField.GroupFieldDisplayType.Number:
                                node.text = DBReaderUtils.GetValue<string>(reader, "FNumber");
                                break;

                            default:
                                node.text = string.Format("{0}({1})", DBReaderUtils.GetValue<string>(reader, "FNumber"), DBReaderUtils.GetValue<string>(reader, "FName"));
                                break;
                        }
                        // Every node starts as "parentnode"; nodes found below to have no children
                        // are reset to an empty class.
                        node.cls = "parentnode";
                        node.parentid = DBReaderUtils.GetValue<string>(reader, "FParentID");
                        node.children = new List<TreeNode>();
                        // Dictionary.Add throws on a repeated FID, so the query must return each
                        // group once.
                        nodesById.Add(node.id, node);
                    }
                }
                // parentIds collects the loaded ids that are used as FParentID by any row of the
                // table, not only by rows passing the filter. A group whose children are all
                // filtered out therefore still keeps "parentnode".
                List<string> parentIds = new List<string>();
                string[] nodeIds = (from p in nodesById.Keys select p).ToArray<string>();
                if (nodeIds.Length > 0)
                {
                    // All node ids go in one varchar-list table parameter, sized from the distinct
                    // count; the query is skipped when nothing was read.
                    string sqlWithCardinality = StringUtils.GetSqlWithCardinality(nodeIds.Distinct<string>().Count<string>(), "@ids", 2, false);
                    SqlParam idsParam = new SqlParam("@ids", KDDbType.Udt_VarcharList, nodeIds.Distinct<string>().ToArray<string>());
                    string sql = string.Format("select distinct FParentID from {0} where exists (" + sqlWithCardinality + "  where b.FId=FParentID)", tableName);
                    using (IDataReader parentReader = DBUtils.ExecuteReader(ctx, sql, idsParam))
                    {
                        while (parentReader.Read())
                        {
                            parentIds.Add(DBReaderUtils.GetValue<string>(parentReader, "FParentID"));
                        }
                    }
                }
                // Linking runs after every node exists, so a child read before its parent still
                // finds it. A node whose parentid is not among the loaded ids becomes a root. For
                // example, rows 1 (parent 0) and 2 (parent 1) give root 1 with child 2. Node 1
                // keeps "parentnode" because "1" is in parentIds, and node 2 gets "".
                foreach (string key in nodesById.Keys)
                {
                    TreeNode current = nodesById[key];
                    if (!nodesById.ContainsKey(current.parentid))
                    {
                        rootNodes.Add(current);
                    }
                    else
                    {
                        nodesById[current.parentid].children.Add(current);
                    }
                    if (!parentIds.Contains(current.id))
                    {
                        current.cls = "";
                    }
                }
                result = rootNodes;
            }
            return result;
        }

        public List<TreeNode> GetGroupNodes(Context ctx, string groupId, string tableName, string filter, GroupField.GroupFieldSortType sortType)
        {
            // Uses the IDAndName display, which gives "number(name)" text.
            return this.GetGroupTreeNodes(ctx, groupId, tableName, filter, sortType, GroupField.GroupFieldDisplayType.IDAndName);
        }

        public List<TreeNode> GetGroupNodes(Context ctx, string groupId, string tableName, string filter)
        {
            // Defaults to OrderDefine, which uses the number-first ordering.
            return this.GetGroupNodes(ctx, groupId, tableName, filter, GroupField.GroupFieldSortType.OrderDefine);
        }

        /// <summary>
        /// Forwards to SearchTreeViewChildNodes with no base field and no search value, so results
        /// have no ORDER BY and show "number(name)".
        /// </summary>
        [Obsolete("弃用，不支持排序和显示，请使用SearchTreeViewChildNodes方法")]
        public List<TreeNode> GetTreeViewChildNodes(Context ctx, BusinessInfo businessInfo, string currentId)
        {
            return this.SearchTreeViewChildNodes(ctx, businessInfo, null, currentId, null);
        }

        /// <summary>
        /// Lists base-data records as flat leaf nodes. It takes a number column from the base
        /// field's SrcFindFieldName and a name column from SrcDisplayFieldName, and builds a LIKE
        /// search on either column. It picks an ordering from GroupSortType, runs a paged query
        /// through QueryService, and formats each row's text according to GroupDisplayType.
        /// </summary>
        public List<TreeNode> GetBaseDataNodes(Context ctx, BaseDataQueryObject queryPara)
        {
            List<TreeNode> list = new List<TreeNode>();
            // Without a base field or business info there is nothing to query, so an empty list is
            // returned.
            if ((queryPara.BaseField == null) || (queryPara.Info == null))
            {
                return list;
            }
            string queryValue = string.Empty;
            if (queryPara.QueryValue != null)
            {
                // Single quotes are doubled because the value is embedded in quoted LIKE literals
                // below; for example, O'Neil becomes O''Neil.
                queryValue = queryPara.QueryValue.Replace("'", "''");
            }
            string numberFieldName = string.Empty;
            string nameFieldName = string.Empty;
            string numberFilter = string.Empty;
            string nameFilter = string.Empty;
            List<SelectorItemInfo> selectorItemInfos = new List<SelectorItemInfo>();
            string pkFieldName = queryPara.Info.GetForm().PkFieldName;
            // The primary key is selected first, so every node gets an id.
            selectorItemInfos.Add(new SelectorItemInfo(pkFieldName));
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(queryPara.BaseField.SrcFindFieldName))
            {
                // Skipped when the find field is the key itself, so the same column is not
                // selected twice.
                if (!StringUtils.EqualsIgnoreCase(queryPara.BaseField.SrcFindFieldName, pkFieldName))
                {
                    selectorItemInfos.Add(new SelectorItemInfo(queryPara.BaseField.SrcFindFieldName));
                }
                Field findField = queryPara.Info.GetField(queryPara.BaseField.SrcFindFieldName);
                if (findField != null)
                {
                    numberFieldName = findField.FieldName;
                    // Matches anywhere in the value; queryValue "01" builds "FNumber LIKE '%01%'"
                    // when the number column is FNumber.
                    numberFilter = string.Format("{0} LIKE '%{1}%'", numberFieldName, queryValue);
                }
            }
            // The display field is used only when it differs from the find field; when they match,
            // nameFieldName stays empty and rows show the number alone.
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(queryPara.BaseField.SrcDisplayFieldName) && !StringUtils.EqualsIgnoreCase(queryPara.BaseField.SrcDisplayFieldName, queryPara.BaseField.SrcFindFieldName))
            {
                // The case-insensitive check stops the key or another already-selected column from
                // being added twice.
                if (!selectorItemInfos.Exists(e => StringUtils.EqualsIgnoreCase(e.Key, queryPara.BaseField.SrcDisplayFieldName)))
                {
                    selectorItemInfos.Add(new SelectorItemInfo(queryPara.BaseField.SrcDisplayFieldName));
                }
                Field displayField = queryPara.Info.GetField(queryPara.BaseField.SrcDisplayFieldName);
                if (displayField != null)
                {
                    nameFieldName = displayField.FieldName;
                    nameFilter = string.Format("{0} LIKE '%{1}%'", nameFieldName, queryValue);
                }
            }
            string orderByClauseWihtKey = string.Empty;
            string defaultOrderBy = string.Empty;
            // Number first, then name. For example, FNumber and FName give "FNumber,FName", while
            // a name column alone gives ",FName", which the Trim turns into "FName".
            if (!string.IsNullOrWhiteSpace(numberFieldName))
            {
                defaultOrderBy = numberFieldName;
            }
            if (!(string.IsNullOrWhiteSpace(nameFieldName) || StringUtils.EqualsIgnoreCase(nameFieldName, numberFieldName)))
            {
                defaultOrderBy += string.Format(",{0}", nameFieldName);
            }
            defaultOrderBy = defaultOrderBy.Trim(new char[] { ',' });
            switch (((GroupField.GroupFieldSortType) queryPara.BaseField.GroupSortType))
            {
                case GroupField.GroupFieldSortType.OrderDefine:
                    orderByClauseWihtKey = defaultOrderBy;
                    break;

                case GroupField.GroupFieldSortType.Id:
                    orderByClauseWihtKey = pkFieldName;
                    break;

                // A Number or Name sort whose column is missing leaves the ordering empty.
                case GroupField.GroupFieldSortType.Number:
                    if (!string.IsNullOrWhiteSpace(numberFieldName))
                    {
                        orderByClauseWihtKey = numberFieldName;
                    }
                    break;

                case GroupField.GroupFieldSortType.Name:
                    if (!string.IsNullOrWhiteSpace(nameFieldName))
                    {
                        orderByClauseWihtKey = nameFieldName;
                    }
                    break;

                default:
                    orderByClauseWihtKey = defaultOrderBy;
                    break;
            }
            QueryService service = new QueryService();
            // The filter applies only when queryValue is non-blank and joins the two LIKE
            // conditions with OR; StartRow and Limit select the page.
            QueryBuilderParemeter parameter = new QueryBuilderParemeter {
                FormId = queryPara.Info.GetForm().Id,
                SelectItems = selectorItemInfos,
                FilterClauseWihtKey = ObjectUtils.IsNullOrEmptyOrWhiteSpace(queryValue) ? string.Empty : StringUtils.JoinFilterString(numberFilter, nameFilter, "OR"),
                OrderByClauseWihtKey = orderByClauseWihtKey,
                StartRow = queryPara.StartIndex,
                Limit = queryPara.Limit,
                RequiresDataPermission = queryPara.RequiresDataPermission,
                ParentFormId = queryPara.ParentFormId
            };
            // Org isolation is applied only when the field filters by org and the lookup form's
            // policy type string is "2" or "3".
            if (queryPara.BaseField.FilterByOrg)
            {
                BaseDataService baseDataService = new BaseDataService();
                string baseDataPolicyType = baseDataService.GetBaseDataPolicyType(ctx, queryPara.BaseField.LookUpObject.FormId);
                if ((baseDataPolicyType == 2.ToString("D")) || (baseDataPolicyType == 3.ToString("D")))
                {
                    parameter.IsolationOrgList = queryPara.IsolationOrgList;
                }
            }
            // The query object is rendered as split-page SQL, and the reading below runs inside a
            // ReadOnlyDBScope.
            string sql = service.GetQueryObject(ctx, parameter).ToSplitPageSqlQueryString();
            using (new ReadOnlyDBScope())
            {
                using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql))
                {
                    while (reader.Read())
                    {
                        // Text starts as the number, the name overrides it, and both non-blank
                        // give "number(name)"; for example, "A01" and "Steel" give "A01(Steel)".
                        string displayText = string.Empty;
                        string name = string.Empty;
                        string number = string.Empty;
                        if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(numberFieldName))
                        {
                            number = DBReaderUtils.GetValue<string>(reader, numberFieldName);
                            displayText = number;
                        }
                        if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(nameFieldName))
                        {
                            name = DBReaderUtils.GetValue<string>(reader, nameFieldName);
                            displayText = name;
                        }
                        if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(name) && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(number))
                        {
                            displayText = string.Format("{0}({1})", number, name);
                        }
                        // Display type 1 shows the name, or the number when no name column exists.
                        // Display type 2 shows the number, or the name when no number column
                        // exists. Any other value keeps the combined text.
                        switch (queryPara.BaseField.GroupDisplayType)
                        {
                            case 1:
                                if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(nameFieldName))
                                {
                                    displayText = number;
                                    break;
                                }
                                displayText = name;
                                break;

                            case 2:
                                if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(numberFieldName))
                                {
                                    displayText = name;
                                    break;
                                }
                                displayText = number;
                                break;
                        }
                        // Each node is a leaf with parentid "0", so the list is flat; null text
                        // becomes an empty string.
                        TreeNode node = new TreeNode {
                            id = DBReaderUtils.GetValue<string>(reader, pkFieldName),
                            text = displayText ?? string.Empty,
                            Name = name,
                            Number = number,
                            xtype = "",
                            cls = "leaf",
                            parentid = "0"
                        };
                        list.Add(node);
                    }
                }
            }
            return list;
        }

        public List<TreeNode> GetBaseDataNodes(Context ctx, BusinessInfo businessInfo, BaseDataField baseField, int startIndex, int limit, string queryValue)
        {
            // Only start, limit and search value are set; every other option of the query object
            // keeps what its constructor gives.
            BaseDataQueryObject queryPara = new BaseDataQueryObject(businessInfo, baseField) {
                StartIndex = startIndex,
                Limit = limit,
                QueryValue = queryValue
            };
            return this.GetBaseDataNodes(ctx, queryPara);
        }

        public List<TreeNode> SearchBaseDataNodes(Context ctx, BusinessInfo businessInfo, BaseDataField baseField, string value)
        {
            // Starts at 0 with limit 0x7fffffff (2147483647), so every match is asked for.
            return this.GetBaseDataNodes(ctx, businessInfo, baseField, 0, 0x7fffffff, value);
        }

        /// <summary>
        /// Reads the direct children of currentId in a tree-model base-data form. These are rows
        /// whose parent column equals currentId, joined to the _L table for the user's locale,
        /// optionally filtered by number or name, and ordered by baseField's sort type.
        /// </summary>
        public List<TreeNode> SearchTreeViewChildNodes(Context ctx, BusinessInfo businessInfo, BaseDataField baseField, string currentId, string value)
        {
            List<TreeNode> list;
            using (new ReadOnlyDBScope())
            {
                // Forms that do not use the tree model return an empty list; the early return
                // still disposes the scope.
                if (!businessInfo.GetForm().UseTreeModel)
                {
                    return new List<TreeNode>();
                }
                string tableName = businessInfo.GetEntity(0).TableName;
                string pkFieldName = businessInfo.GetForm().PkFieldName;
                // The parent column name comes from the form's "FParentID" field, so the form must
                // define it.
                string fieldName = businessInfo.GetField("FParentID").FieldName;
                List<TreeNode> nodes = new List<TreeNode>();
                StringBuilder builder = new StringBuilder();
                builder.AppendFormat("SELECT A.{0}, A.{1}, A.FNUMBER, B.FNAME ", pkFieldName, fieldName);
                // The INNER JOIN drops records that have no name row for the user's LCID.
                builder.AppendFormat(" FROM {0} a INNER JOIN {0}_L B ON (A.{1} = B.{1} AND b.FLocaleId = @LCID ) ", tableName, pkFieldName);
                builder.AppendFormat(" WHERE {0} = @CurrentID ", fieldName);
                List<SqlParam> sqlParams = new List<SqlParam> { new SqlParam("@LCID", KDDbType.Int32, ctx.UserLocale.LCID), new SqlParam("@CurrentID", KDDbType.AnsiString, currentId) };
                if (!string.IsNullOrWhiteSpace(value))
                {
                    // A single @FNUMBER parameter serves both LIKE tests; value "st" binds as
                    // "%st%".
                    builder.AppendFormat(" AND (A.FNUMBER LIKE @FNUMBER OR B.FNAME LIKE @FNUMBER) ", new object[0]);
                    sqlParams.Add(new SqlParam("@FNUMBER", KDDbType.String, string.Format(@"%{0}%", value)));
                }
                // Without baseField no ORDER BY is appended, so row order is left to the database.
                if (baseField != null)
                {
                    builder.Append(" ORDER BY ");
                    switch (((GroupField.GroupFieldSortType) baseField.GroupSortType))
                    {
                        case GroupField.GroupFieldSortType.OrderDefine:
                            builder.Append(" A.FNUMBER,B.FNAME ");
                            break;

                        case GroupField.GroupFieldSortType.Id:
                            builder.AppendFormat(" A.{0}", pkFieldName);
                            break;

                        case GroupField.GroupFieldSortType.Number:
                            builder.Append(" A.FNUMBER ");
                            break;

                        case GroupField.GroupFieldSortType.Name:
                            builder.Append(" B.FNAME ");
                            break;

                        default:
                            builder.Append(" A.FNUMBER,B.FNAME ");
                            break;
                    }
                }
                using (IDataReader reader = DBUtils.ExecuteReader(ctx, builder.ToString(), sqlParams))
                {
                    while (reader.Read())
                    {
                        // The default text is "number(name)"; with a baseField, display type 1
                        // shows the name only and 2 the number only.
                        string displayText = string.Format("{0}({1})", DBReaderUtils.GetValue<string>(reader, "FNumber"), DBReaderUtils.GetValue<string>(reader, "FName"));
                        if (baseField != null)
                        {
                            switch (baseField.GroupDisplayType)
                            {
                                case 1:
                                    displayText = DBReaderUtils.GetValue<string>(reader, "FName");
                                    break;

                                case 2:
                                    displayText = DBReaderUtils.GetValue<string>(reader, "FNumber");
                                    break;
                            }
                        }
                        // These nodes are marked "floder" and carry the real parent id, unlike the
                        // flat leaf nodes from GetBaseDataNodes.
                        TreeNode node = new TreeNode {
                            id = DBReaderUtils.GetValue<string>(reader, pkFieldName),
                            text = displayText,
                            xtype = "",
                            cls = "floder",
                            parentid = DBReaderUtils.GetValue<string>(reader, fieldName)
                        };
                        nodes.Add(node);
                    }
                }
                list = nodes;
            }
            return list;
        }

        /// <summary>
        /// Returns the fidentityid of rows where key equals value, as the first table of the result
        /// set. value is written into the SQL through its string form, so a string value must
        /// already carry its own quotes.
        /// </summary>
        public DataTable FastLocate(Context ctx, string tablename, string key, object value)
        {
            string sql = "select fidentityid from {0} where {1}={2}";
            sql = string.Format(sql, tablename, key, value);
            DataSet set = DBUtils.ExecuteDataSet(ctx, sql);
            return set.Tables[0];
        }

        public List<FormatCondition> GetFormateInfo(Context ctx, string formid)
        {
            // Always returns a new empty list.
            return new List<FormatCondition>();
        }

        public object[] GetIds(Context ctx, string tableName, string primaryKey)
        {
            // Reads one column from every row of the table.
            string sql = "select " + primaryKey + " from " + tableName;
            // Only the first column of each row is kept, in read order.
            return (from p in DBUtils.ExecuteEnumerable(ctx, sql, CommandType.Text, new SqlParam[0]) select p[0]).ToArray<object>();
        }

        public DynamicObject[] GetObjData(Context ctx, string tableName, BusinessInfo businessInfo, string primaryKey)
        {
            // Same key read as GetIds.
            string sql = "select " + primaryKey + " from " + tableName;
            object[] ids = (from p in DBUtils.ExecuteEnumerable(ctx, sql, CommandType.Text, new SqlParam[0]) select p[0]).ToArray<object>();
            IViewService viewService = ServiceFactory.GetViewService(ctx);
            // Loads full DynamicObjects for those keys through the view service, typed by the
            // business info.
            return viewService.Load(ctx, ids, businessInfo.GetDynamicObjectType());
        }

        /// <summary>
        /// Deletes the rows whose primaryKey column holds one of primaryKeyValues. The checks run
        /// in order (values, key name, table name), each throwing ArgumentException that names the
        /// parameter.
        /// </summary>
        public void DeleteTableRows(Context ctx, string tableName, string primaryKey, string[] primaryKeyValues)
        {
            if ((primaryKeyValues == null) || (primaryKeyValues.Length < 1))
            {
                throw new ArgumentException(ResManager.LoadKDString("不能为空", "002002030001942", SubSystemType.BOS), "primaryKeyValues");
            }
            if (string.IsNullOrWhiteSpace(primaryKey))
            {
                throw new ArgumentException(ResManager.LoadKDString("不能为空", "002002030001942", SubSystemType.BOS), "primaryKey");
            }
            if (string.IsNullOrWhiteSpace(tableName))
            {
                throw new ArgumentException(ResManager.LoadKDString("不能为空", "002002030001942", SubSystemType.BOS), "tableName");
            }
            // Values are deduplicated before binding and the size hint uses the same distinct
            // count; for example, {"7","7","9"} binds two values.
            string sqlWithCardinality = StringUtils.GetSqlWithCardinality(primaryKeyValues.Distinct<string>().Count<string>(), "@PrimaryKeyValues", 2, false);
            // The bound list surfaces as column fid in the subquery and is compared with
            // tableName.primaryKey.
            string sql = "DELETE {0} where exists (" + sqlWithCardinality + "  where fid = {0}.{1});";
            sql = string.Format(sql, tableName, primaryKey);
            SqlParam keysParam = new SqlParam("@PrimaryKeyValues", KDDbType.Udt_VarcharList, primaryKeyValues.Distinct<string>().ToArray<string>());
            DBUtils.Execute(ctx, sql, new SqlParam[] { keysParam });
        }

        /// <summary>
        /// Reads the number, parent and full parent path of the given group ids from the group's
        /// GroupTableName.
        /// </summary>
        public List<GroupNodeInfo> GetGroupNodeInfo(Context ctx, FormGroup group, object[] nodeIds)
        {
            List<GroupNodeInfo> list;
            using (new ReadOnlyDBScope())
            {
                List<GroupNodeInfo> nodeInfos = new List<GroupNodeInfo>();
                int[] ids = new int[nodeIds.Count<object>()];
                for (int i = 0; i < nodeIds.Count<object>(); i++)
                {
                    // Convert.ToInt32 throws for values that cannot be converted, so nodeIds must
                    // be numeric; "12" and 12L both become 12.
                    ids[i] = Convert.ToInt32(nodeIds[i]);
                }
                // Bound as Udt_IntList with 1 as the third argument, whereas the varchar-list
                // queries above pass 2.
                string sqlWithCardinality = StringUtils.GetSqlWithCardinality(ids.Distinct<int>().Count<int>(), "@ids", 1, false);
                string sql = "select fid,fnumber,fparentid,ffullparentid from {0} t1 \r\n                where exists (" + sqlWithCardinality + "  where b.FId=t1.fid)";
                sql = string.Format(sql, group.GroupTableName);
                SqlParam idsParam = new SqlParam("@ids", KDDbType.Udt_IntList, ids);
                using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql, new SqlParam[] { idsParam }))
                {
                    while (reader.Read())
                    {
                        // fid and fparentid are kept as raw objects, while fnumber and
                        // ffullparentid are read as strings.
                        nodeInfos.Add(new GroupNodeInfo(DBReaderUtils.GetValue<object>(reader, "fid"), DBReaderUtils.GetString(reader, "fnumber"), DBReaderUtils.GetValue<object>(reader, "fparentid"), DBReaderUtils.GetString(reader, "ffullparentid")));
                    }
                }
                list = nodeInfos;
            }
            return list;
        }

        /// <summary>
        /// Counts the rows a list would show for formId under filter scheme schemeId by driving the
        /// row-count service. It loads the form's metadata and the "BOS_List" metadata, then sets
        /// plug-ins, a permission item, the scheme and an empty regular filter on a
        /// ListOpenParameter. Finally it calls Initialize, LoadData and GetRowCount through
        /// reflection, in that order.
        /// </summary>
        public int GetListRowCount(Context ctx, string formId, string schemeId)
        {
            // The type is resolved by assembly-qualified name at run time, so no compile-time
            // reference is needed; creation fails if it cannot be resolved.
            Type rowCountServiceType = TypesContainer.GetOrRegister("Kingdee.BOS.Web.List.ListRowCountWebService,Kingdee.BOS.Web");
            object rowCountService = Activator.CreateInstance(rowCountServiceType);
            IMetaDataService metaDataService = ServiceFactory.GetMetaDataService(ctx);
            ListOpenParameter parameter = new ListOpenParameter(formId, string.Empty);
            parameter.Context = ctx;
            parameter.FormMetaData = (FormMetadata)metaDataService.Load(ctx, formId, true);
            parameter.ListFormMetaData = (FormMetadata)metaDataService.Load(ctx, "BOS_List", string.Empty, true);
            Form form = parameter.FormMetaData.BusinessInfo.GetForm();
            // The list plug-ins are created from the form itself, so the count runs with the same
            // plug-ins the list uses.
            parameter.SetCustomParameter(FormConst.PlugIns, form.CreateListPlugIns());
            parameter.SetCustomParameter(FormConst.PermissionItemId, "6e44119a58cb4a8e86f6c385e14a17ad");
            parameter.SetCustomParameter("filterschemeid", schemeId);
            parameter.SetCustomParameter("listfilterparameter", new ListRegularFilterParameter());
            // Initialize runs first and receives the parameter plus the provider built from the
            // form; LoadData and GetRowCount follow on the same instance.
            rowCountService.GetType().GetMethod("Initialize").Invoke(rowCountService, new object[] { parameter, this.GetListServiceProvider(form) });
            rowCountService.GetType().GetMethod("LoadData").Invoke(rowCountService, new object[0]);
            object rowCount = rowCountService.GetType().GetMethod("GetRowCount").Invoke(rowCountService, new object[0]);
            // The unboxing cast throws if GetRowCount returns anything other than an int.
            return (int) rowCount;
        }

        /// <summary>
        /// Registers, keyed by interface or proxy type, the view, the view and model plug-in
        /// proxies, the model, the filter model, the default value calculator and the DB model
        /// service; the last three are created by name through reflection.
        /// </summary>
        private IResourceServiceProvider GetListServiceProvider(Form form)
        {
            FormServiceProvider provider = new FormServiceProvider();
            provider.Add(typeof(IDynamicFormView), this.CreateListView(form));
            provider.Add(typeof(DynamicFormViewPlugInProxy), new ListViewPlugInProxy());
            provider.Add(typeof(DynamicFormModelPlugInProxy), new ListModelPlugInProxy());
            provider.Add(typeof(IDynamicFormModelService), this.GetListModel(form));
            Type serviceType = TypesContainer.GetOrRegister("Kingdee.BOS.Model.ListFilter.ListFilterModel,Kingdee.BOS.Model");
            provider.Add(typeof(IListFilterModelService), Activator.CreateInstance(serviceType));
            serviceType = TypesContainer.GetOrRegister("Kingdee.BOS.Business.DynamicForm.DefaultValue.DefaultValueCalculator,Kingdee.BOS.Business.DynamicForm");
            provider.Add(typeof(IDefaultValueCalculator), Activator.CreateInstance(serviceType));
            serviceType = TypesContainer.GetOrRegister("Kingdee.BOS.Business.DynamicForm.DBModel.DBModelService,Kingdee.BOS.Business.DynamicForm");
            provider.Add(typeof(IDBModelService), Activator.CreateInstance(serviceType));
            return provider;
        }

        /// <summary>
        /// An ElementType of 2100 gives IntegratedListView. Otherwise, TreeListView is used when
        /// some form group's field lies outside an EntryEntity, and ListView in every remaining
        /// case.
        /// </summary>
        private IDynamicFormView CreateListView(Form form)
        {
            if (form.ElementType == 2100)
            {
                Type integratedListViewType = TypesContainer.GetOrRegister("Kingdee.BOS.Web.List.IntegratedListView,Kingdee.BOS.Web");
                return (IDynamicFormView) Activator.CreateInstance(integratedListViewType);
            }
            if ((form.FormGroups != null) && (form.FormGroups.Count > 0))
            {
                List<FormGroup> list = (from g in form.FormGroups
                    where !(g.GroupField.Entity is EntryEntity)
                    select g).ToList<FormGroup>();
                if (list.Count > 0)
                {
                    Type treeListViewType = TypesContainer.GetOrRegister("Kingdee.BOS.Web.List.TreeListView,Kingdee.BOS.Web");
                    return (IDynamicFormView) Activator.CreateInstance(treeListViewType);
                }
            }
            Type listViewType = TypesContainer.GetOrRegister("Kingdee.BOS.Web.List.ListView,Kingdee.BOS.Web");
            return (IDynamicFormView) Activator.CreateInstance(listViewType);
        }

        /// <summary>
        /// TreeListModel is chosen whenever the form has any group, including entry-entity groups
        /// that CreateListView skips, so the view and model kinds can differ for such forms.
        /// </summary>
        private IDynamicFormModelService GetListModel(Form form)
        {
            Type type = null;
            if ((form.FormGroups != null) && (form.FormGroups.Count > 0))
            {
                type = TypesContainer.GetOrRegister("Kingdee.BOS.Model.List.TreeListModel,Kingdee.BOS.Model");
            }
            else
            {
                type = TypesContainer.GetOrRegister("Kingdee.BOS.Model.List.ListModel,Kingdee.BOS.Model");
            }
            return (IDynamicFormModelService) Activator.CreateInstance(type);
        }
    }
}
