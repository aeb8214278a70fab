/*
 * Builds a flat tracking table for linked business-flow documents. For a form, an entity and a set
 * of entity ids, it loads their link instances and link rows through BFHisDataRepository. It then
 * lays out every chain of source-to-target hops as one output row, with a pair of id columns per
 * table. BuildBFTrackerTempTable first tries BuildBFTrackerTempTableWithHis2, which walks the link
 * graph one level at a time through per-line session tables and unions the finished lines into the
 * output. If that throws, it falls back to BuildBFTrackerTempTableWithHis, which self-joins a copy
 * of the link rows once per table and then removes fork rows with generated DELETE statements.
 * Both paths return the output table name, its table columns and a map from table to source-id
 * column alias, and drop their intermediate tables.
 */
using Kingdee.BOS.App.Data;
using Kingdee.BOS.BusinessEntity.BusinessFlow;
using Kingdee.BOS.Core.BusinessFlow.ServiceArgs;
using Kingdee.BOS.KDThread;
using Kingdee.BOS.Log;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;


namespace Kingdee.BOS.App.Core.BusinessFlow.Repositories
{
    /// <summary>
    /// 单据关联关系跟踪器
    /// </summary>
    class InstanceTrackRepository
    {
        /// <summary>
        /// 单据关联关系实例结点中间表字段部分(32)
        /// </summary>
        private const string _instEntryFields = @"
(
    FRouteId VARCHAR(36),
    FInstanceId VARCHAR(36),
    FLineId int,
    FSTableName VARCHAR(36),
    FSId int,
    FTTableName VARCHAR(36),
    FTId int,
    FFirstNode CHAR(1),
    FCreateTime DATETIME
)
";
        /// <summary>
        /// Same layout as _instEntryFields except that FSId and FTId are bigint;
        /// CreateInstEntryTmpTable picks this one when args.IsInt64 is set.
        /// </summary>
        private const string _instEntryFields64 = @"
(
    FRouteId VARCHAR(36),
    FInstanceId VARCHAR(36),
    FLineId int,
    FSTableName VARCHAR(36),
    FSId bigint,
    FTTableName VARCHAR(36),
    FTId bigint,
    FFirstNode CHAR(1),
    FCreateTime DATETIME
)
";
        /// <summary>
        /// Login context used for every database call and passed to the repositories and metadata
        /// reader created here; it is set once by the constructor.
        /// </summary>
        private Context Context { get; set; }

        /// <summary>
        /// 聚集索引
        /// </summary>
        private string _clusteredIndex = " CREATE  INDEX IDX_{0} ON {1}(fidentityid) ";

        /// <summary>
        /// 主键索引
        /// </summary>
        private string _pkIndex = " CREATE  INDEX IDX_{0}_PK ON {1}({2}) ";
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="ctx">登录信息</param>
        public InstanceTrackRepository(Context ctx)
        {
            this.Context = ctx;
        }

        /// <summary>
        /// 根据实例ID和单据体标识，在查询分视图里根据实例Id去查询这条实例所有的数据，包括单据头，以及所有的单据体数据。
        /// 先将满足条件的实例中间所有记录转入临时表，然后根据查询ID单据体列表，进行关联查询，同时将它对应的SID列进行输出。
        /// </summary>
        /// <param name="args">数据实体</param>
        /// <returns>返回临时数据的临时表名</returns>
        public BuildBFTrackerTempTableResult BuildBFTrackerTempTable(BuildBFTrackerTempTableArgs args)
        {
            // args.IsNewTracker chooses the strategy: true tries the graph-walking builder first,
            // false goes straight to the self-join builder.
            BuildBFTrackerTempTableResult result;
            // 按分表模式
            if (args.IsNewTracker)
            {
                try
                {
                    result = this.BuildBFTrackerTempTableWithHis2(args);
                }
                catch (Exception ex)
                {
                    // Any exception from the newer builder is logged by message only and answered
                    // by a full rebuild with the older builder, so the caller still gets a result.
                    Logger.Error("BuildBFTrackerTempTableWithHis2", ex.Message, null);
                    result = this.BuildBFTrackerTempTableWithHis(args);
                    // Clearing the flag on the shared args object means any later call made with
                    // the same args skips the newer builder entirely.
                    args.IsNewTracker = false; // 不再走新逻辑
                }
            }
            else
            {
                result = this.BuildBFTrackerTempTableWithHis(args);
            }
            return result;
        }

        /// <summary>
        /// 横向查询节点数据
        /// </summary>
        private BuildBFTrackerTempTableResult BuildBFTrackerTempTableWithHis(BuildBFTrackerTempTableArgs args)
        {
            // The work runs in a fixed order: copy the link rows into a session table, gather the
            // table names, build and run one CREATE-from-SELECT statement plus its indexes and
            // pruning deletes, then drop every intermediate table. On Oracle, statistics are
            // gathered on the output table last.
            BuildBFTrackerTempTableResult result = new BuildBFTrackerTempTableResult();
            string tempTableOut = string.Empty;
            using (SessionScope session = new SessionScope())
            {
                #region 1. 创建临时表并且填入相应的值
                // 创建输出临时表
                tempTableOut = TemporaryTableUtil.CreateTemporaryTableName(this.Context);
                // 创建临时表 - 存储有关系的实例实体对应关系
                string tmpTableInstEntry = CreateInstEntryTmpTable(args.IsInt64);
                // 查询entry所在的表
                string entryTableNumber = this.ReadEntryTableName(args.FormId, args.EntityKey);
                // 取相关实例数据

                ReadInstDatasWithHisArgs readInstArgs = null;
                // Ids come either as an in-memory list or, when a table name is given, from that
                // existing ids table; both constructors take the entry table name first.
                if (string.IsNullOrWhiteSpace(args.IdsTempTableName))
                {
                    readInstArgs = new ReadInstDatasWithHisArgs(entryTableNumber, args.EntityIds);
                }
                else
                {
                    readInstArgs = new ReadInstDatasWithHisArgs(entryTableNumber, args.IdsTempTableName);
                }
                BFHisDataRepository hisRepo = new BFHisDataRepository(this.Context);
                // The result carries the names of the session tables for master ids, instances,
                // link rows and amounts, plus the master-id count; all five are dropped at the end
                // of this method.
                ReadInstDatasWithHisResult readInstResult = hisRepo.ReadInstDatasWithHis(readInstArgs);
                // 将相关实例数据复制到本次数据跟踪的临时表
                int count = this.CopyEntryToTmpTable(tmpTableInstEntry, readInstResult.TmpTableInst, readInstResult.TmpTableEntry);
                #endregion

                #region 2. 完成数据的横向输出
                // 收集要横向输出的节点表名集合
                List<string> tableNames = this.ReadAllTableNames(args, tmpTableInstEntry);
                // 表名与SID字段别名的对应关系
                Dictionary<string, string> sIDColumnAlias = new Dictionary<string, string>();
                // The form's own entry table must have a column pair even if it was neither
                // requested nor reached as a target, because _pkIndex below indexes the column
                // named after it.
                if (!tableNames.Contains(entryTableNumber))
                {
                    tableNames.Add(entryTableNumber);
                }
                // 构建SQL
                string sql = this.BuildReadDataSQL(tableNames, tempTableOut, readInstResult.TmpTableMasterIds, readInstResult.TmpTableMasterIdsCount, tmpTableInstEntry, count, ref sIDColumnAlias);
                if (string.IsNullOrWhiteSpace(sql))
                {
                    return null;
                }

                // The create statement goes first in the batch so the index and delete statements
                // after it find the output table already built.
                List<SqlObject> listSql = new List<SqlObject>();
                List<SqlParam> param = new List<SqlParam>();
                listSql.Add(new SqlObject(sql, param));

                // 添加索引
                string perfixTableName = tempTableOut.Substring(0, 13).ToString().Replace("-", "").ToString();
                // The index name prefix is the first 13 characters of the output table name with
                // dashes removed; _clusteredIndex indexes fidentityid and _pkIndex indexes the
                // column named after the entry table.
                listSql.Add(new SqlObject(string.Format(_clusteredIndex, perfixTableName, tempTableOut), new List<SqlParam>()));
                listSql.Add(new SqlObject(string.Format(_pkIndex, perfixTableName, tempTableOut, entryTableNumber), new List<SqlParam>()));
                // The pruning deletes are appended to the same batch, after the create and index
                // statements they depend on; the node count passed is the number of distinct table
                // names.
                DeleteRedundancyData(args, tempTableOut, tableNames, tableNames.Distinct().Count(), ref listSql);
                // 批量执行
                DBUtils.ExecuteBatch(this.Context, listSql);
                #endregion

                #region 3. 返回跟踪结果
                // TableColumns is the full name list in the order used to build the SELECT, and so
                // in the order of the output's per-table columns.
                result.TempTableName = tempTableOut;
                result.TableColumns = tableNames;
                result.SIDColumnsAlias = sIDColumnAlias;

                // The intermediate tables are dropped only after the batch has run, since the
                // batch reads the copy table and the master-ids table.
                DBUtils.DropSessionTemplateTable(this.Context, tmpTableInstEntry);
                DBUtils.DropSessionTemplateTable(this.Context, readInstResult.TmpTableMasterIds);
                DBUtils.DropSessionTemplateTable(this.Context, readInstResult.TmpTableInst);
                DBUtils.DropSessionTemplateTable(this.Context, readInstResult.TmpTableEntry);
                DBUtils.DropSessionTemplateTable(this.Context, readInstResult.TmpTableAmount);
                #endregion
            }

            // The dbms_stats block is Oracle's dialect, so only Oracle runs it.
            if (this.Context.DatabaseType == DatabaseType.Oracle)
            {
                // 对临时表做统计信息操作
                string analyzeSqlparam="/*dialect*/ Begin dbms_stats.gather_table_stats(user,'{0}',method_opt=>'for all columns size 254',cascade=>true); end;";
                // The output table name goes into the statistics call as a string literal; the
                // block runs outside the session scope, after the table is complete.
                string analyzeSql=string.Format(analyzeSqlparam, tempTableOut);
                DBUtils.Execute(this.Context, analyzeSql);
            }
            

            return result;
        }

        /// <summary>
        /// 拷贝数据
        /// </summary>
        /// <param name="tmpTableInstEntry"></param>
        /// <param name="instTable"></param>
        /// <param name="entryTable"></param>
        /// <returns></returns>
        private int CopyEntryToTmpTable(string tmpTableInstEntry, string instTable, string entryTable)
        {
            // Joins instances to their link rows on FInstanceId but writes the instance's
            // FMasterId into FInstanceId, so later joins on FInstanceId group link rows by master.
            // The returned row count becomes a cardinality hint in BuildReadDataSQL.
            StringBuilder strSql = new StringBuilder();
            strSql.AppendFormat("INSERT INTO {0} ", tmpTableInstEntry).AppendLine();
            strSql.AppendLine("       (FRouteId, FInstanceId, FLineId, FSTableName, FSId, FTTableName, FTId ,FFirstNode, FCreateTime) ");
            strSql.AppendLine("SELECT bfEntry.FRouteId, bfInst.FMasterId AS FInstanceId, bfEntry.FLineId, ");
            strSql.AppendLine("       bfEntry.FSTableName, bfEntry.FSId, ");
            strSql.AppendLine("       bfEntry.FTTableName, bfEntry.FTId, ");
            strSql.AppendLine("       bfEntry.FFirstNode, bfEntry.FCreateTime ");
            strSql.AppendFormat("  FROM {0} bfInst ", instTable);
            strSql.AppendFormat(" INNER JOIN {0} bfEntry on (bfEntry.FInstanceId = bfInst.FInstanceId) ", entryTable);
            // All non-first-node rows are kept, but a first-node row is kept only when its FSId is
            // 0. For example, a first-node row with FSId 5 is dropped, while one with FSId 0 stays
            // and later serves as the t1 start row.
            strSql.AppendLine(" WHERE bfEntry.FFirstNode <> '1' or bfEntry.FSID = 0 ");
            return DBUtils.Execute(this.Context, strSql.ToString());
        }

        /// <summary>
        /// 要跟踪的节点表
        /// </summary>
        /// <param name="args"></param>
        /// <param name="tmpTableInstEntry"></param>
        /// <returns></returns>
        private List<string> ReadAllTableNames(BuildBFTrackerTempTableArgs args, string tmpTableInstEntry)
        {
            // Requested names come first in their given order, and names found as targets in the
            // copy table follow without repeats. This order fixes the order of the per-table CASE
            // columns in the output.
            List<string> tableNames = new List<string>();
            List<string> argTableNames = args.TableNames;
            if (argTableNames != null && argTableNames.Count > 0)
            {
                tableNames.AddRange(argTableNames);
            }
            List<string> instTableNames = this.ReadTableNames(tmpTableInstEntry);
            foreach (string tableName in instTableNames)
            {
                if (!tableNames.Contains(tableName))
                {
                    tableNames.Add(tableName);
                }
            }

            return tableNames;
        }

        /// <summary>
        /// 读取跟踪表中的表名
        /// </summary>
        /// <param name="tmpTableInstEntry"></param>
        /// <returns></returns>
        private List<string> ReadTableNames(string tmpTableInstEntry)
        {
            // Reads each distinct target table name once; blank names are skipped so they never
            // become columns.
            string sql = string.Format("SELECT DISTINCT FTTableName FROM {0}", tmpTableInstEntry);
            List<string> tableNames = new List<string>();
            DBService dbService = new DBService();
            using (IDataReader reader = dbService.ExecuteReader(this.Context, sql))
            {
                while (reader.Read())
                {
                    string name = Convert.ToString(reader[0]);
                    if (!string.IsNullOrWhiteSpace(name))
                    {
                        tableNames.Add(name);
                    }
                }
            }
            return tableNames;
        }

        /// <summary>
        /// 完成数据SQL
        /// </summary>
        /// <param name="tableNames"></param>
        /// <param name="tmpTableOut"></param>
        /// <param name="tmpTableMasterIds"></param>
        /// <param name="tmpTableMasterIdsCount"></param>
        /// <param name="tmpTableInstEntry"></param>
        /// <param name="tmpTableInstEntryCount"></param>
        /// <param name="sIDColumnAlias"></param>
        /// <returns></returns>
        private string BuildReadDataSQL(List<string> tableNames, string tmpTableOut, string tmpTableMasterIds, int tmpTableMasterIdsCount, string tmpTableInstEntry, int tmpTableInstEntryCount, ref Dictionary<string, string> sIDColumnAlias)
        {
            // Joins the copy table to itself once per table name: t1 is the start row of each
            // master, t2 is the next hop, and t3 onward are optional further hops. Each hop's
            // target must equal the next hop's source. For each table, two CASE columns pick FTId
            // and FSId from whichever level targets that table. Every level also emits
            // t{n}_TableName and t{n}_Id, which the pruning deletes filter on.
            StringBuilder strSelect = new StringBuilder();
            StringBuilder selectColumn = new StringBuilder();
            StringBuilder strFrom = new StringBuilder();
            StringBuilder strSql = new StringBuilder();
            // With no table names there is nothing to project, so null is returned and the caller
            // stops before running anything.
            if (tableNames.Count() <= 0)
            {
                return null;
            }
            int tableCount = tableNames.Count;
            int columnNumber = 0;
            HashSet<string> entrys = new HashSet<string>();
            // Counts how many SId aliases have been cut down to the same 27-character prefix, so
            // BuildTableNameSId can number them apart.
            Dictionary<string, int> dctSubTableNames = new Dictionary<string, int>();
            
            for (int i = 1; i <= tableCount; i++)
            {
                // The per-level columns replace NULL from unmatched left joins with ' ' and 0,
                // using each database's own null function. These non-null values are what the NOT
                // IN tests in the pruning deletes compare.
                if (this.Context.DatabaseType == DatabaseType.MsSql)
                {
                    selectColumn.AppendFormat("       , ISNULL(t{0}.FTTableName,' ') as t{0}_TableName, ISNULL(t{0}.FTId, 0) as t{0}_Id", i.ToString()).AppendLine();
                }
                else if (this.Context.DatabaseType == DatabaseType.MySql)
                {
                    selectColumn.AppendFormat("       , IFNULL(t{0}.FTTableName,' ') as t{0}_TableName, IFNULL(t{0}.FTId, 0) as t{0}_Id", i.ToString()).AppendLine();
                }else if (this.Context.DatabaseType == DatabaseType.PostgreSql)
                {
                    selectColumn.AppendFormat("       , COALESCE(t{0}.FTTableName,' ') as t{0}_TableName, COALESCE(t{0}.FTId, 0) as t{0}_Id", i.ToString()).AppendLine();
                }
                else
                {
                    selectColumn.AppendFormat("       , nvl(t{0}.FTTableName,' ') as t{0}_TableName, nvl(t{0}.FTId, 0) as t{0}_Id", i.ToString()).AppendLine();
                }
                string columnName = tableNames[i - 1];
                string columnNameSID = this.BuildTableNameSId(columnName, dctSubTableNames);
                // entrys makes sure a table listed twice still gets only one pair of CASE columns,
                // since a second pair would repeat the same column names in the output.
                if (tableNames.Count() == 0 || !entrys.Contains(columnName))
                {
                    strSelect.Append("       (CASE ");
                    // The WHEN branches run from the deepest level down, so the deepest level that
                    // targets the table wins. With names [A, B], A's column reads: CASE WHEN
                    // t2.FTTableName='A' THEN t2.FTId WHEN t1.FTTableName='A' THEN t1.FTId ELSE 0
                    // END.
                    for (int j = 0; j < tableCount; j++)
                    {
                        columnNumber = tableCount - j;
                        strSelect.AppendFormat("WHEN t{0}.FTTableName = '{1}' THEN t{0}.FTId ", columnNumber, columnName);
                    }
                    strSelect.AppendFormat(" ELSE 0 END) AS {0},", columnName).AppendLine();

                    strSelect.Append("       (CASE ");
                    for (int j = 0; j < tableCount; j++)
                    {
                        columnNumber = tableCount - j;
                        strSelect.AppendFormat("WHEN t{0}.FTTableName = '{1}' THEN t{0}.FSId ", columnNumber, columnName);
                    }

                    strSelect.AppendFormat(" ELSE 0 END) AS {0},", columnNameSID).AppendLine();
                    entrys.Add(columnName);
                    // Records which alias holds each table's source id; callers receive this map
                    // as SIDColumnsAlias.
                    sIDColumnAlias[columnName] = columnNameSID;
                }
                if (i == 1)
                {
                    // The master-ids table drives the query, and each subquery carries its table's
                    // row count as a cardinality hint.
                    strFrom.AppendFormat("  FROM (select /*+ cardinality(b  {0})*/FMasterId from {1} b) TMasterIds ", tmpTableMasterIdsCount, tmpTableMasterIds).AppendLine();

                    strFrom.AppendFormat(" INNER JOIN (select /*+ cardinality(b  {0})*/b.*  from {1} b) t1 ", tmpTableInstEntryCount, tmpTableInstEntry);
                    // t1 must be a first-node row with FSID 0 for the same master, which matches
                    // the start rows CopyEntryToTmpTable kept.
                    strFrom.AppendFormat("ON (TMasterIds.FMasterId = t1.FInstanceId AND t1.FFirstNode = '1' AND t1.FSID = 0) ", i - 1, i).AppendLine();
                }
                else if (i == 2)
                {
                    // The second level is an inner join, so a master whose start row has no next
                    // hop yields no output row at all.
                    strFrom.AppendFormat(" INNER JOIN  (select /*+ cardinality(b  {3})*/b.*  from {0} b) t{2} ON (t{1}.FInstanceId = t{2}.FInstanceId AND t{1}.FTTableName = t{2}.FSTableName AND t{1}.FTId = t{2}.FSId AND t{2}.FFirstNode = '0') ", tmpTableInstEntry, i - 1, i, tmpTableInstEntryCount).AppendLine();
                }
                else
                {
                    // From the third level on, left joins let shorter chains survive with NULLs,
                    // which the null functions above turn into ' ' and 0.
                    strFrom.AppendFormat("  LEFT JOIN (select /*+ cardinality(b  {3})*/b.*  from {0} b) t{2} ON (t{1}.FInstanceId = t{2}.FInstanceId AND t{1}.FTTableName = t{2}.FSTableName AND t{1}.FTId = t{2}.FSId AND t{2}.FFirstNode = '0') ", tmpTableInstEntry, i - 1, i, tmpTableInstEntryCount).AppendLine();
                }
            }

            strSql.AppendLine("/*dialect*/ ");
            // MsSql使用SELECT INTO建表，其他数据库使用Create Table AS
            if (this.Context.DatabaseType != DatabaseType.MsSql)
            {
                strSql.AppendFormat(" Create Table {0} AS", tmpTableOut).AppendLine();
            }
            strSql.AppendLine("SELECT ");
            strSql.Append(strSelect.ToString());
            // MySQL numbers rows with a user variable that the cross-joined subquery resets to 0,
            // ordered by t1.FTTableName. The other databases use ROW_NUMBER over the same order.
            if (this.Context.DatabaseType == DatabaseType.MySql)
            {
                strSql.AppendLine("       (@rowNum:=@rowNum+1) as fidentityid");
            }
            else
            {
                strSql.AppendLine("       ROW_NUMBER() OVER(ORDER BY t1.FTTableName) fidentityid");
            }
            // Each per-level line begins with a comma, so the block follows the fidentityid column
            // directly.
            strSql.Append(selectColumn.ToString());
            if (this.Context.DatabaseType == DatabaseType.MsSql)
            {
                strSql.Append(" INTO ");
                strSql.AppendLine(tmpTableOut);
            }
            strSql.Append(strFrom.ToString());
            if (this.Context.DatabaseType == DatabaseType.MySql)
            {
                strSql.Append(" , (Select (@rowNum :=0) ) b ");
                strSql.Append(" order by t1.FTTableName");
            }

            return strSql.ToString();
        }

        /// <summary>
        /// 生成表对应的SID字段名
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <param name="dctSubTableNames">表名与字段别名索引的字典</param>
        /// <returns>返回表对应的SID字段名</returns>
        private string BuildTableNameSId(string tableName, Dictionary<string, int> dctSubTableNames)
        {
            // Keeps the SId alias within 30 characters. A 25-character name gives name_SId (29
            // characters); a 27- or 28-character name gives name_S. A 35-character name gives its
            // first 27 characters plus a counter plus _S, so two such names sharing a prefix
            // become prefix0_S and prefix1_S.
            string columnNameSID = tableName + "_SId";
            if (columnNameSID.Length > 30)
            {
                if (tableName.Length <= 28)
                {
                    columnNameSID = tableName + "_S";
                }
                else
                {
                    string refreshTable = tableName.Substring(0, 27);
                    int subIndex = 0;
                    // TryGetValue leaves subIndex at 0 for a prefix seen for the first time, and
                    // the stored count is then raised for the next table with the same prefix.
                    dctSubTableNames.TryGetValue(refreshTable, out subIndex);
                    columnNameSID = string.Format("{0}{1}_S", refreshTable, subIndex);
                    subIndex++;
                    dctSubTableNames[refreshTable] = subIndex;
                }
            }
            return columnNameSID;
        }

        /// <summary>
        /// 清理冗余数据 使用发叉方式处理会导致输出数据重复
        /// </summary>
        /// <param name="args"></param>
        /// <param name="tempTable">临时表名</param>
        /// <param name="tableNumbers">目前预使用的表</param>
        /// <param name="allNodeCount">表数量</param>
        /// <param name="sqlList">list，增加删除语句</param>
        private void DeleteRedundancyData(BuildBFTrackerTempTableArgs args,string tempTable, List<string> tableNumbers, int allNodeCount, ref List<SqlObject> sqlList)
        {
            // Pruning only applies when specific tables were requested; otherwise every joined row
            // stays in the output.
            if (allNodeCount == 0 || args.TableNames == null || args.TableNames.Count == 0)
            {
                return;
            }

            // Drops repeated requested names while keeping their order, so each name appears once
            // in the IN lists and drives only one round of fork deletes.
            List<string> allArgTableNumber = new List<string>();
            foreach (string ft in args.TableNames)
            {
                if (!allArgTableNumber.Contains(ft))
                {
                    allArgTableNumber.Add(ft);
                }
            }

            // 创建索引  IDX_{0}_T{1}
            string perfixTableName = tempTable.Substring(0, 13).ToString().Replace("-", "").ToString();
            // Adds one index per level on its table-name and id columns, which the delete
            // statements below filter and group on.
            for (int i = 1; i <= allNodeCount; i++)
            {
                sqlList.Add(new SqlObject(string.Format("CREATE  INDEX IDX_{0}_T{1} ON {2}(T{1}_TableName,T{1}_Id)", perfixTableName, i.ToString(), tempTable), new List<SqlParam>()));
            }
            
            // 所有行都必须TableNames中存在
            string TableNumberJoinString = string.Join("','", allArgTableNumber);
            // The names are joined with ',' so that wrapping them in ('...') gives a quoted IN
            // list; for [A, B] the list reads 'A','B'.
            string sql = this.BuildSQLDeleteNoTable(tempTable, allNodeCount, TableNumberJoinString);
            if (!string.IsNullOrWhiteSpace(sql))
            {
                // The first delete removes rows in which no level targets any requested table.
                sqlList.Add(new SqlObject(sql, new List<SqlParam>()));
            }

            // 分叉数据去除
            for (int i = 1; i < allNodeCount; i++)
            {
                // For each level except the last, and each requested table at that level, two
                // deletes are queued: first the fork rows, then the duplicate fork rows.
                foreach (string node in allArgTableNumber)
                {
                    string sqlFork = this.BuildSQLDeleteFork(tempTable, allNodeCount, i, node, TableNumberJoinString);
                    string sqkForkDup = this.BuildSQLDeleteForkDup(tempTable, allNodeCount, i, node, TableNumberJoinString);
                    if (!string.IsNullOrWhiteSpace(sqlFork))
                    {
                        sqlList.Add(new SqlObject(sqlFork, new List<SqlParam>()));
                    }

                    if (!string.IsNullOrWhiteSpace(sqkForkDup))
                    {
                        // 去除重复的分叉数据
                        sqlList.Add(new SqlObject(sqkForkDup, new List<SqlParam>()));
                    }
                }
            }
        }

        /// <summary>
        /// 生成SQL删除所有的表都不为指定的表的数据行
        /// </summary>
        /// <param name="tempTable"></param>
        /// <param name="allNodeCount"></param>
        /// <param name="allArgTableNumber"></param>
        /// <returns></returns>
        private string BuildSQLDeleteNoTable(string tempTable, int allNodeCount, string allArgTableNumber)
        {
            // Builds one NOT IN test per level joined by AND. For two levels and tables A, B it
            // gives DELETE FROM T WHERE t1_TableName NOT IN ('A','B') AND t2_TableName NOT IN
            // ('A','B').
            StringBuilder sb = new StringBuilder();
            string tmpCond = "";
            for (int i = 1; i <= allNodeCount; i++)
            {
                sb.AppendFormat("{0} t{1}_TableName NOT IN ('{2}')", tmpCond, i.ToString(), allArgTableNumber);
                tmpCond = " AND ";
            }

            string sql = string.Format("DELETE FROM {0} WHERE {1}", tempTable, sb.ToString());

            return sql;
        }

        /// <summary>
        /// 生成SQL删除分叉数据
        /// </summary>
        /// <param name="tempTable">临时表名</param>
        /// <param name="allNodeCount">所有节点数</param>
        /// <param name="forkIndex">分叉底  第一层下标为1,第二层下标为2,依此类推</param>
        /// <param name="tableNumber">分叉点表名</param>
        /// <param name="allArgTableNumber">指定的表</param>
        /// <returns>SQL字符串</returns>
        private string BuildSQLDeleteFork(string tempTable, int allNodeCount, int forkIndex, string tableNumber, string allArgTableNumber)
        {
            // 判断无分叉情况
            if (allNodeCount <= forkIndex)
            {
                return "";
            }

            // Deletes rows that pass through tableNumber at level forkIndex and reach no requested
            // table deeper down, when another row with the same id at that level does reach one. A
            // branch that dead-ends is removed in favour of a sibling that continues.
            StringBuilder notCond = new StringBuilder();
            StringBuilder inCond = new StringBuilder();

            string tmpTableNumberSplite = "";
            for (int i = forkIndex + 1; i <= allNodeCount; i++)
            {
                notCond.AppendFormat(" AND t{0}_TableName NOT IN ('{1}')", i.ToString(), allArgTableNumber);
                inCond.AppendFormat(" {0} t{1}_TableName IN ('{2}')", tmpTableNumberSplite, i.ToString(), allArgTableNumber);
                tmpTableNumberSplite = " OR ";
            }

            // For forkIndex 1 and three levels, the outer filter is t1_TableName='A' plus NOT IN
            // tests on t2 and t3. The subquery selects t1_Id values whose rows have t2 or t3 in
            // the list.
            string deleteSql = string.Format(@"
DELETE FROM {0} 
      WHERE t{1}_TableName = '{2}'
        {3} 
        AND t{1}_Id IN (
            SELECT t{1}_Id FROM {0} WHERE t{1}_TableName = '{2}' AND ({4})
        )", tempTable, forkIndex, tableNumber, notCond.ToString(), inCond.ToString());

            return deleteSql;
        }

        /// <summary>
        /// 生成SQL删除重复分叉数据
        /// </summary>
        /// <param name="tempTable">临时表名</param>
        /// <param name="allNodeCount">所有节点数</param>
        /// <param name="forkIndex">分叉底  第一层下标为1,第二层下标为2,依此类推</param>
        /// <param name="tableNumber">分叉点表名</param>
        /// <param name="allArgTableNumber">指定的表</param>
        /// <returns>SQL字符串</returns>
        private string BuildSQLDeleteForkDup(string tempTable, int allNodeCount, int forkIndex, string tableNumber, string allArgTableNumber)
        {
            // 判断无分叉情况
            if (allNodeCount <= forkIndex)
            {
                return "";
            }


            // The grouping key is the table/id pair of every level up to forkIndex; with forkIndex
            // 2 it is t1_TableName, t1_Id, t2_TableName, t2_Id.
            StringBuilder selWhere = new StringBuilder();
            string tmpSplit = "";
            for (int i = 1; i <= forkIndex; i++)
            {
                selWhere.AppendFormat("{0} t{1}_TableName, t{1}_Id", tmpSplit, i.ToString());
                tmpSplit = ",";
            }

            // The unqualified fidentityid in the WHERE refers to the row being deleted, because
            // the derived table only exposes maxfidentityid. The subquery therefore finds a row
            // only when that row holds the largest fidentityid of its group.
            string selCond = string.Format(" select maxfidentityid from ( SELECT Max(fidentityid) maxfidentityid FROM {0} GROUP BY {1} ) t1 where t1.maxfidentityid=fidentityid ", tempTable, selWhere.ToString());

            StringBuilder notCond = new StringBuilder();
            StringBuilder inCond = new StringBuilder();
            string tmpTableNumberSplite = "";
            for (int i = forkIndex + 1; i <= allNodeCount; i++)
            {
                notCond.AppendFormat(" AND t{0}_TableName NOT IN ('{1}')", i.ToString(), allArgTableNumber);
                inCond.AppendFormat(" {0} t{1}_TableName IN ('{2}')", tmpTableNumberSplite, i.ToString(), allArgTableNumber);
                tmpTableNumberSplite = " OR ";
            }

            // Among rows at tableNumber that reach no deeper requested table, a row is deleted
            // unless it has the highest fidentityid of its group. The group max is taken over the
            // whole table, not just these rows.
            string deleteSql = string.Format(@"
DELETE FROM {0} 
      WHERE t{1}_TableName = '{2}'
        {3} 
        AND not exists ({4})", tempTable, forkIndex, tableNumber, notCond.ToString(), selCond);

            return deleteSql;
        }

        /// <summary>
        /// 创建实例结点中间表
        /// </summary>
        /// <param name="isInt64"></param>
        /// <returns>返回创建的实例结点中间表表名</returns>
        private string CreateInstEntryTmpTable(bool isInt64)
        {
            // The session helper returns the actual table name created from the
            // TM_BF_INSTANCEENTRY base, and that name is used for the indexes and returned.
            string result = string.Empty;
            if (isInt64)
            {
                result = DBUtils.CreateSessionTemplateTable(this.Context, "TM_BF_INSTANCEENTRY", _instEntryFields64);
            }
            else
            {
                result = DBUtils.CreateSessionTemplateTable(this.Context, "TM_BF_INSTANCEENTRY", _instEntryFields);
            }

            //创建索引
            DBUtils.CreateSessionTemplateTableIndex(this.Context, string.Format("CREATE INDEX IDX_{0}_INST ON {0}(FInstanceId) ", result));
            // The three indexes match the lookups made on this table: by instance, by source table
            // and id, and by target table and id.
            DBUtils.CreateSessionTemplateTableIndex(this.Context, string.Format("CREATE INDEX IDX_{0}_SID ON {0}(FSTableName,FSId) ", result));
            DBUtils.CreateSessionTemplateTableIndex(this.Context, string.Format("CREATE INDEX IDX_{0}_TID ON {0}(FTTableName,FTId) ", result));
            return result;
        }

        /// <summary>
        /// 读取实体单据实体的条目表编号
        /// </summary>
        /// <param name="formId">单据实体</param>
        /// <param name="entityKey">单据体</param>
        /// <returns>返回表名</returns>
        private string ReadEntryTableName(string formId, string entityKey)
        {
            // Resolves the entry's physical table through the business-flow metadata and returns
            // an empty string when no table definition is found.
            BusinessFlowMetadataReader reader = new BusinessFlowMetadataReader(this.Context);
            TableDefine define = reader.GetTableDefine(formId, entityKey, true);
            if (define == null)
                return string.Empty;
            else
                return define.TableNumber;

        }
        /// <summary>
        /// 横向输出的一条数据线
        /// </summary>
        private class Line
        {
            /// <summary>
            /// Table the line currently ends at, which is the target of its last hop.
            /// </summary>
            public string TbNumber { get; set; }
            /// <summary>
            /// Number of hops from the root line; the root has level 0 and each child adds 1.
            /// </summary>
            public int Level { get; set; }
            /// <summary>
            /// Tables visited along the path from the root, in order, including repeats; used to
            /// detect a table that appears again on the same path.
            /// </summary>
            public List<string> LstTbNumber { get; set; }
            /// <summary>
            /// Id column alias for each table on the path. InputDataTempTableOut checks these
            /// against the alias keys to decide which column pairs a line fills.
            /// </summary>
            public List<string> LstTbNumberAlias { get; set; }

            /// <summary>
            /// Session table holding one row per path: FMasterId plus the four columns added for
            /// each hop.
            /// </summary>
            public string TempTbName { get; set; }

            /// <summary>
            /// Four aliases for the last hop from GetColumnAlias: target id, target table name,
            /// source id and source table name.
            /// </summary>
            public string[] ColumnAlias { get; set; }

            /// <summary>
            /// 创建数据线
            /// </summary>
            /// <param name="tbNumber"></param>
            /// <param name="level"></param>
            /// <param name="tbNumbers"></param>
            /// <param name="tempTbName"></param>
            /// <param name="columnAlias"></param>
            /// <param name="tbNumberAlias"></param>
            /// <returns></returns>
            public static Line Create(string tbNumber, int level, List<string> tbNumbers, string tempTbName, string[] columnAlias, List<string> tbNumberAlias)
            {
                // Starts with an empty target list; callers fill it through GetTargetTbNumbers
                // once the line's table exists.
                return new Line
                {
                    TbNumber = tbNumber,
                    Level = level,
                    LstTbNumber = tbNumbers,
                    LstTbNumberAlias = tbNumberAlias,
                    TempTbName = tempTbName,
                    ColumnAlias = columnAlias,
                    TargetTbNumbers = new List<string>()
                };
            }

            /// <summary>
            /// 子结点的表
            /// </summary>
            public List<string> TargetTbNumbers { get; set; }
        }

        /// <summary>
        /// 横向输出新版本
        /// </summary>
        /// <param name="args"></param>
        private BuildBFTrackerTempTableResult BuildBFTrackerTempTableWithHis2(BuildBFTrackerTempTableArgs args)
        {
            // The newer builder loads link data, walks the link graph into leaf lines, and creates
            // an output table with one id/SId column pair per alias. It then unions the leaf lines
            // into that table and indexes it. The repository's session tables are dropped in the
            // finally block, even when a step throws and the caller falls back.
            BuildBFTrackerTempTableResult result = new BuildBFTrackerTempTableResult();

            #region 1. 创建临时表并且填入相应的值
            using (SessionScope session = new SessionScope())
            {
                ReadInstDatasWithHisResult readInstResult = null;
                try
                {
                    // 创建输出临时表
                    string tempTableOut = TemporaryTableUtil.CreateTemporaryTableName(this.Context);
                    // 表名与字段别名
                    Dictionary<string, string[]> allColumnAlias = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
                    // allColumnAlias maps each id alias, case-insensitively, to its four aliases.
                    // repColumnAlias maps a table that recurs on a path to its name followed by
                    // the id aliases of its repeats.
                    Dictionary<string, List<string>> repColumnAlias = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
                    // 返回输出内容
                    List<Line> lstLine = new List<Line>();

                    // 查询entry所在的表
                    string rootTbNumber = this.ReadEntryTableName(args.FormId, args.EntityKey);
                    // Collects every known table name so that GetColumnAlias can avoid giving an
                    // id alias the same name as a real table.
                    HashSet<string> lstTbNumber = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    // A null TableNames throws here, and BuildBFTrackerTempTable then answers with
                    // the older builder.
                    foreach (string tbNumer in args.TableNames)
                    {
                        lstTbNumber.Add(tbNumer);
                    }
                    // When the entry table cannot be resolved, no link data is read; the output
                    // then holds only requested columns and no rows.
                    if (!string.IsNullOrWhiteSpace(rootTbNumber))
                    {
                        // 取相关实例数据
                        ReadInstDatasWithHisArgs readInstArgs = null;
                        if (string.IsNullOrWhiteSpace(args.IdsTempTableName))
                        {
                            readInstArgs = new ReadInstDatasWithHisArgs(rootTbNumber, args.EntityIds);
                        }
                        else
                        {
                            readInstArgs = new ReadInstDatasWithHisArgs(rootTbNumber, args.IdsTempTableName);
                        }
                        // Amount data is not requested on this path, and the finally block drops
                        // only the master-ids, instance and link-row tables.
                        readInstArgs.IsGetAmount = false;
                        BFHisDataRepository hisRepo = new BFHisDataRepository(this.Context);
                        readInstResult = hisRepo.ReadInstDatasWithHis(readInstArgs);

                        // 查询本次关联关系涉及的所有单据体表
                        this.GetAllTbNumber(readInstResult.TmpTableEntry, ref lstTbNumber);
                        // The graph walk runs only when at least one master was found; otherwise
                        // lstLine stays empty and the output gets no rows.
                        if (readInstResult.TmpTableMasterIdsCount > 0)
                        {
                            // 生成需求输出的临时表
                            lstLine = this.GeneralLineTempTable(this.Context, readInstResult, rootTbNumber, lstTbNumber, ref allColumnAlias, ref repColumnAlias);
                        }
                    }

                    // Requested tables that no line reached still get a column pair, which
                    // InputDataTempTableOut fills with zeros, so callers find every requested
                    // column.
                    foreach (string tbNumber in args.TableNames)
                    {
                        if (!allColumnAlias.ContainsKey(tbNumber))
                        {
                            this.GetColumnAlias(tbNumber, 0, lstTbNumber, ref allColumnAlias);
                        }
                    }

                    // 创建输出临时表
                    this.CreateTempTableOut(tempTableOut, allColumnAlias);

                    // Must run after CreateTempTableOut, because it inserts positionally into the
                    // columns created there.
                    this.InputDataTempTableOut(lstLine, allColumnAlias, tempTableOut);

                    // 添加输出临时表的索引提高输出速度
                    List<SqlObject> listSql = new List<SqlObject>();
                    // Uses the same index naming as the older builder; the primary index is on the
                    // column named after the root table, which exists when its alias kept the
                    // plain table name.
                    string perfixTableName = tempTableOut.Substring(0, 13).ToString().Replace("-", "").ToString();
                    listSql.Add(new SqlObject(string.Format(_clusteredIndex, perfixTableName, tempTableOut), new List<SqlParam>()));
                    listSql.Add(new SqlObject(string.Format(_pkIndex, perfixTableName, tempTableOut, rootTbNumber), new List<SqlParam>()));
                    DBUtils.ExecuteBatch(this.Context, listSql);

                    // Each value joins the id alias and the SId alias with a comma. For a table
                    // T_ABC with no conflicts the entry is T_ABC -> "T_ABC,T_ABC_SId", unlike the
                    // older builder, which maps to the SId alias alone.
                    Dictionary<string, string> sIDColumnAlias = allColumnAlias.ToDictionary(x => x.Key, y => string.Join(",", y.Value.Take(1).Concat(y.Value.Skip(2).Take(1)).ToArray()));
                    // TableColumns lists alias keys, so a table that repeats on a path also shows
                    // up as its numbered alias, such as T_ABC_1.
                    result.TableColumns = allColumnAlias.Select(x => x.Key).ToList();
                    result.SIDColumnsAlias = sIDColumnAlias;
                    result.TempTableName = tempTableOut;
                    result.RepeateColumnAlias = repColumnAlias;

                }
                finally
                {
                    // readInstResult stays null when the entry table was not found, and then there
                    // is nothing from the repository to drop.
                    if (readInstResult != null)
                    {
                        DBUtils.DropSessionTemplateTable(this.Context, readInstResult.TmpTableMasterIds);
                        DBUtils.DropSessionTemplateTable(this.Context, readInstResult.TmpTableInst);
                        DBUtils.DropSessionTemplateTable(this.Context, readInstResult.TmpTableEntry);
                    }
                }
            }
            #endregion

            return result;
        }

        /// <summary>
        /// 创建横向数据信息列 发叉模型
        /// </summary>
        /// <returns>叶子数据线</returns>
        private List<Line> GeneralLineTempTable(Context context, ReadInstDatasWithHisResult readInstResult, string rootTbNumber, HashSet<string> lstAllTbNumber, ref Dictionary<string, string[]> dicAllColumnAlias, ref Dictionary<string, List<string>> dicRepColumnAlias)
        {
            // Breadth-first walk over the link graph. The root line holds the link rows that
            // target the root table. Each round extends every open line by one hop per target
            // table; a child with no further targets becomes a leaf. Non-root rows whose last
            // target has no outgoing link are also split off as leaves. Intermediate tables are
            // collected in lstTempTbName and dropped in the finally block, while leaf tables are
            // returned for InputDataTempTableOut to read and drop.
            HashSet<string> lstTempTbName = new HashSet<string>();
            try 
            { 
                // GetDBSql puts this "into <table>" text between the select list and the FROM
                // clause, so each query creates its session table from its own result.
                string sqlCreate = " into {0} ";
                int level = 0;
                List<Line> lstLeafLine = new List<Line>();
                List<Line> lstReadLine = new List<Line>();
                List<Line> lstLine = new List<Line>();
                string tempTbName = this.CreateTempTableName(this.Context);

                //【1】 查询第一条数据到指定临时表,获取根结点
                string[] columnAlias = this.GetColumnAlias(rootTbNumber, 0, lstAllTbNumber, ref dicAllColumnAlias);

                List<string> lstTbNumber = new List<string>() { rootTbNumber };
                Line cLine = Line.Create(rootTbNumber, level, lstTbNumber, tempTbName, columnAlias, lstTbNumber);

                StringBuilder strSql = new StringBuilder();
                StringBuilder strSqlSel = new StringBuilder();
                // DISTINCT removes duplicate master/link combinations, and the root hop's columns
                // take the root's four aliases.
                strSqlSel.AppendFormat("select distinct t0.FMasterId,t1.FTID as {0}, t1.FTTableName as {1}, t1.FSID as {2}, t1.FSTableName as {3} ", columnAlias[0], columnAlias[1], columnAlias[2], columnAlias[3]).AppendLine();
                strSql.AppendLine(this.GetDBSql(tempTbName, sqlCreate, strSqlSel.ToString()));
                strSql.AppendFormat(" from {0} t0   ", readInstResult.TmpTableInst).AppendLine();
                strSql.AppendFormat(" Inner join {0} t1 on t0.FInstanceId = t1.FInstanceId ", readInstResult.TmpTableEntry).AppendLine();
                strSql.AppendFormat(" where t1.FTTableName='{0}' ", rootTbNumber).AppendLine();
                DBUtils.Execute(context, strSql.ToString());

                // Targets are read only after the root table exists, because GetTargetTbNumbers
                // joins from it.
                cLine.TargetTbNumbers = this.GetTargetTbNumbers(cLine, readInstResult);
                lstReadLine.Add(cLine);
                lstTempTbName.Add(tempTbName);

                //【2】 循环查询并且写入指定临时表
                while (lstReadLine.Count > 0)
                {
                    foreach (Line line in lstReadLine)
                    {
                        // Only non-root lines are checked for dead ends, so root rows without an
                        // outgoing link never become leaves.
                        if (line.Level > 0)
                        {
                            strSql.Clear();
                            StringBuilder sb = new StringBuilder();
                            strSql.AppendLine("select count(1)  ");
                            sb.AppendFormat(" from {0} t0 ", line.TempTbName).AppendLine();
                            sb.AppendFormat(" where t0.{0}='{1}' ", line.ColumnAlias[1], line.TbNumber).AppendLine();
                            // Counts rows whose last target id and table never appear as a source
                            // in any link row; these paths end at this level.
                            sb.AppendFormat(" and not exists  (select 1 from {0} t1 where t0.{1} = t1.FSID and t0.{2} = t1.FSTableName )  ", readInstResult.TmpTableEntry, line.ColumnAlias[0], line.ColumnAlias[1]);
                            strSql.AppendLine(sb.ToString());
                            int number = DBUtils.ExecuteScalar<int>(context, strSql.ToString());
                            // 查询出来该结点的所有数据作为一个叶子结点
                            if (number > 0) 
                            {
                                strSql.Clear();
                                strSqlSel.Clear();
                                // The dead-end rows are copied into a new table that becomes a
                                // leaf with the same path data, because the child joins below drop
                                // these rows.
                                tempTbName = this.CreateTempTableName(this.Context);
                                strSqlSel.AppendLine("select t0.* ");
                                strSql.AppendLine(this.GetDBSql(tempTbName, sqlCreate, strSqlSel.ToString()));
                                strSql.AppendLine(sb.ToString());
                                DBUtils.Execute(context, strSql.ToString());
                                Line tmpLeafLine = Line.Create(line.TbNumber, line.Level, line.LstTbNumber, tempTbName, line.ColumnAlias, line.LstTbNumberAlias);
                                lstLeafLine.Add(tmpLeafLine);
                            }
                            // The line's own table is now only an intermediate, so it is queued
                            // for dropping; the root table was queued when it was created.
                            lstTempTbName.Add(line.TempTbName);
                        }

                        // 查询下一层数据 
                        foreach (string tTbNumber in line.TargetTbNumbers)
                        {
                            // 判断此次遍历的表是否和上级表重复
                            List<string> lst = line.LstTbNumber.FindAll(x => x.EqualsIgnoreCase(tTbNumber));
                            // When the target table is already on the path, GetColumnAlias is
                            // called with the number of earlier occurrences so the repeat gets its
                            // own columns. For a path [T_ABC, T_X] that targets T_ABC, the count 1
                            // yields T_ABC_1, and later repeats at the same depth reuse that set.
                            if (lst.Count > 0)
                            {
                                columnAlias = this.GetColumnAlias(tTbNumber, lst.Count, lstAllTbNumber, ref dicAllColumnAlias);
                                if (!dicRepColumnAlias.ContainsKey(tTbNumber))
                                {
                                    List<string> repTemp = new List<string>();
                                    repTemp.Add(tTbNumber);
                                    repTemp.Add(columnAlias[0]);
                                    dicRepColumnAlias[tTbNumber] = repTemp;
                                }
                                else
                                {
                                    List<string> repTemp = dicRepColumnAlias[tTbNumber];
                                    // The repeat list holds the table name first, then each
                                    // distinct id alias given to its repeats.
                                    if (!repTemp.Contains(columnAlias[0]))
                                    {
                                        repTemp.Add(columnAlias[0]);
                                    }
                                }
                            }
                            else
                            {
                                // A table reached on different branches reuses its existing alias
                                // set, so the same table fills the same output columns wherever it
                                // appears.
                                if (!dicAllColumnAlias.TryGetValue(tTbNumber, out columnAlias))
                                {
                                    columnAlias = this.GetColumnAlias(tTbNumber, 0, lstAllTbNumber, ref dicAllColumnAlias);
                                }
                            }

                            strSql.Clear();
                            strSqlSel.Clear();
                            tempTbName = this.CreateTempTableName(this.Context);
                            // The child table keeps every column of the parent row and adds the
                            // four aliases for the new hop.
                            strSqlSel.AppendFormat("select distinct t0.*, " +
                                " t2.FTID as {0},t2.FTTableName as {1},t2.FSID as {2}, " +
                                " t2.FSTableName as {3}", columnAlias[0], columnAlias[1], columnAlias[2], columnAlias[3]);
                            strSql.AppendLine(this.GetDBSql(tempTbName, sqlCreate, strSqlSel.ToString()));
                            strSql.AppendFormat(" from {0} t0 ", line.TempTbName);
                            strSql.AppendFormat(" Inner join {0} t1 on t0.FMasterId = t1.FMasterId ", readInstResult.TmpTableInst);
                            // Parent rows are tied back to their instance through FMasterId, then
                            // matched to link rows in that instance whose source is the parent's
                            // last target.
                            strSql.AppendFormat(" Inner join {0} t2 on t1.FInstanceId = t2.FInstanceId and t0.{1} = t2.FSID and t0.{2} = t2.FSTableName", readInstResult.TmpTableEntry, line.ColumnAlias[0], line.ColumnAlias[1]);
                            strSql.AppendFormat(" where t2.FTTableName='{0}' ", tTbNumber);
                            // Zero inserted rows means no link to this target from the parent's
                            // rows; the empty table is queued for dropping and the branch ends.
                            int rtn = DBUtils.Execute(context, strSql.ToString());
                            if (rtn == 0)
                            {
                                lstTempTbName.Add(tempTbName);
                                continue;
                            }

                            // The path lists are copied rather than shared, so sibling lines
                            // created from the same parent do not change each other.
                            List<string> lstTbNumbers = new List<string>();
                            List<string> lstTbNumberAlias = new List<string>();
                            lstTbNumbers.AddRange(line.LstTbNumber);
                            lstTbNumbers.Add(tTbNumber);
                            lstTbNumberAlias.AddRange(line.LstTbNumberAlias);
                            lstTbNumberAlias.Add(columnAlias[0]);
                            Line tmpLine = Line.Create(tTbNumber, line.Level + 1, lstTbNumbers, tempTbName, columnAlias, lstTbNumberAlias);
                            tmpLine.TargetTbNumbers = this.GetTargetTbNumbers(tmpLine, readInstResult);
                            // A child with no further targets is complete and goes straight to the
                            // leaves; the others are read in the next round.
                            if (tmpLine.TargetTbNumbers.Count == 0)
                            {
                                lstLeafLine.Add(tmpLine);
                            }
                            else
                            {
                                lstLine.Add(tmpLine);
                            }
                        }
                    }
                    // The next round reads only the lines created in this round, and the loop ends
                    // when a round creates none.
                    lstReadLine.Clear();
                    lstReadLine.AddRange(lstLine);
                    lstLine.Clear();
                }

                //返回运算结果 
                return lstLeafLine;
            }
            finally
            {
                this.DropTempTable(lstTempTbName);
            }
        }

        /// <summary>
        /// 拼接查询和写入临时表语句
        /// </summary>
        /// <param name="tempTbName"></param>
        /// <param name="sqlCreate"></param>
        /// <param name="sqlSelect"></param>
        /// <returns></returns>
        private string GetDBSql(string tempTbName, string sqlCreate, string sqlSelect)
        {
            // Example: for table TMPX and select "select t0.*" the result is "select t0.*" then "
            // into TMPX " on the next line, and the caller appends the FROM clause.
            StringBuilder str = new StringBuilder();
            sqlCreate = string.Format(sqlCreate, tempTbName);
            str.AppendLine(sqlSelect);
            str.AppendLine(sqlCreate);
            return str.ToString();
        }

        /// <summary>
        /// 查询目的单据的表
        /// </summary>
        /// <param name="sLine"></param>
        /// <param name="readInstResult"></param>
        /// <returns></returns>
        private List<string> GetTargetTbNumbers(Line sLine, ReadInstDatasWithHisResult readInstResult)
        {
            // Lists the distinct target tables reachable in one hop from the line's last target,
            // using the same join as the child query in GeneralLineTempTable; blank names are
            // skipped.
            List<string> lstTbNumber = new List<string>();
            StringBuilder strSql = new StringBuilder();
            strSql.AppendFormat("SELECT Distinct t2.FTTableName FROM {0} t0 ", sLine.TempTbName).AppendLine();
            strSql.AppendFormat("Inner join {0} t1 on t0.FMasterId = t1.FMasterId ", readInstResult.TmpTableInst).AppendLine();
            strSql.AppendFormat("Inner join {0} t2 on t1.FInstanceId = t2.FInstanceId and t0.{1} = t2.FSID and t0.{2} = t2.FSTableName ", readInstResult.TmpTableEntry, sLine.ColumnAlias[0], sLine.ColumnAlias[1]).AppendLine();
            using (IDataReader reader = DBUtils.ExecuteReader(this.Context, strSql.ToString()))
            {
                while (reader.Read())
                {
                    string tbNumber = ObjectUtils.Object2String(reader["FTTableName"]);
                    if (!string.IsNullOrWhiteSpace(tbNumber))
                    {
                        lstTbNumber.Add(tbNumber);
                    }
                }
            }

            return lstTbNumber;
        }

        /// <summary>
        /// 创建横向输出的临时表
        /// </summary>
        /// <param name="tempTableOut"></param>
        /// <param name="dicColumnAlias"></param>
        private void CreateTempTableOut(string tempTableOut, Dictionary<string, string[]> dicColumnAlias)
        {
            // Columns are FIdentityId, FMasterId, then a bigint id and SId pair for each alias
            // set. InputDataTempTableOut walks the same dictionary, unchanged in between, so its
            // positional insert lines up with these columns.
            string sql = string.Format("Create table {0} (FIdentityId bigint, FMasterId varchar(36)", tempTableOut);
            StringBuilder strSqlSel = new StringBuilder();
            foreach (var cla in dicColumnAlias)
            {
                string[] str = cla.Value;
                strSqlSel.AppendFormat(" ,{0} bigint,{1} bigint", str[0], str[2]).AppendLine();
            }
            sql = sql + strSqlSel.ToString() + ")";
            DBUtils.Execute(this.Context, sql.ToString());
        }

        /// <summary>
        /// 写入数据到输出的临时表中
        /// </summary>
        /// <param name="lstLine"></param>
        /// <param name="dicAllColumnAlias"></param>
        /// <param name="tempTableOut"></param>
        private void InputDataTempTableOut(List<Line> lstLine, Dictionary<string, string[]> dicAllColumnAlias, string tempTableOut)
        {
            try 
            {
                // No leaves means no rows to insert; the finally block then has no tables to drop.
                if (lstLine.Count == 0)
                {
                    return;
                }

                // 拼Union All的SQL
                StringBuilder sbFrom = new StringBuilder();
                sbFrom.AppendLine(" from (");
                int countNum = 1;
                int lineCount = lstLine.Count;
                foreach (Line line in lstLine)
                {
                    // 表中不存在的字段全部赋值为0
                    StringBuilder tmpSbFrom = new StringBuilder();
                    // Every branch of the union must return the same column list, so each alias
                    // set the line's path did not include is filled with literal zeros.
                    tmpSbFrom.Append(" select FMasterId");
                    foreach (var pair in dicAllColumnAlias)
                    {
                        string[] columnAlias = pair.Value;
                        if (line.LstTbNumberAlias.Contains(pair.Key))
                        {
                            tmpSbFrom.AppendFormat(" ,{0},{1} ", columnAlias[0], columnAlias[2]);
                        }
                        else
                        {
                            tmpSbFrom.AppendFormat(" ,0 as {0},0 as {1} ", columnAlias[0], columnAlias[2]);
                        }
                    }

                    tmpSbFrom.AppendFormat(" from {0}", line.TempTbName);
                    sbFrom.AppendLine(tmpSbFrom.ToString());
                    // UNION ALL keeps duplicate rows coming from different leaves; the separator
                    // is omitted after the last line.
                    if (countNum != lineCount)
                    {
                        sbFrom.AppendLine(" union  all ");
                    }
                    countNum++;
                }
                sbFrom.AppendLine(" ) t0");

                // 写入输出的临时表
                StringBuilder sqlIntoSel = new StringBuilder();
                sqlIntoSel.AppendFormat("insert into {0}", tempTableOut);
                string[] firstColumn = dicAllColumnAlias.First().Value;
                // FIdentityId is numbered in FMasterId order. t0.* supplies FMasterId and the
                // alias pairs in creation order, matching the output table's columns.
                sqlIntoSel.AppendFormat(" SELECT ROW_NUMBER() OVER(ORDER BY t0.FMasterId) FIdentityId ").AppendLine();
                sqlIntoSel.AppendLine(" , t0.* ");
                sqlIntoSel.Append(sbFrom.ToString());
                DBUtils.Execute(this.Context, sqlIntoSel.ToString());
            }
            finally 
            { 
                // 删除临时表
                HashSet<string> hs = new HashSet<string>();
                // Leaf tables are dropped whether or not the insert succeeded.
                foreach (Line line in lstLine)
                {
                    hs.Add(line.TempTbName);
                }
                this.DropTempTable(hs);
            }
        }

        /// <summary>
        /// 取字段表达式 
        /// </summary>
        /// <param name="tbNumber"></param>
        /// <param name="times"></param>
        /// <param name="lstAllTbNumber"></param>
        /// <param name="allColumnAlias"></param>
        /// <returns></returns>
        private string[] GetColumnAlias(string tbNumber, int times, HashSet<string> lstAllTbNumber, ref Dictionary<string, string[]> allColumnAlias)
        {
            // Builds the four aliases with '&' between the table part and the suffix, cuts the
            // table part to keep each alias within 30 characters, then numbers it until it is
            // unique. The '&' becomes '_' at the end. For T_ABC with no conflicts the result is
            // T_ABC, T_ABC_TbName, T_ABC_SId, T_ABC_STbName, stored under T_ABC.
            string[] strColumnAlias = new string[4];
            strColumnAlias[0] = tbNumber;
            strColumnAlias[1] = tbNumber + "&TbName";
            strColumnAlias[2] = tbNumber + "&SId";
            strColumnAlias[3] = tbNumber + "&STbName";
            
            for (int i = 0; i < 4; i++)
            {
                // 30位长度限制
                int len = strColumnAlias[i].Length;
                int subTime = 0;

                // 超过30位时截取表名部分，冲突时追加下划线-数字
                if (len > 30)
                {
                    // Truncation keeps the suffix whole. A 28-character table with &STbName (36
                    // characters in total) keeps 30 - (7 + 1) = 22 table characters, giving 30
                    // characters.
                    string[] spiteTbNumber = strColumnAlias[i].Split('&');
                    int postString = 30 - (spiteTbNumber[1].Length + 1);
                    strColumnAlias[i] = spiteTbNumber[0].Substring(0, postString) + "&" + spiteTbNumber[1];
                    len = 30;
                }

                // A conflict is any alias, in any stored set, equal to this candidate ignoring
                // case, so column names stay unique across the whole output table.
                string columnAliasCopy = strColumnAlias[i].Replace('&', '_');
                string[] tblStr = strColumnAlias[i].Split('&');
                int partLen = tblStr[0].Length;
                bool isBasicTbl = false; //别名是否与已有表名相同
                // 循环条件：别名已存在，或别名与已有表名相同
                while (allColumnAlias.Any(x => x.Value.Any(e => e.EqualsIgnoreCase(columnAliasCopy))) || isBasicTbl)
                {
                    isBasicTbl = false;
                    // Reuse happens only for the id alias, once the number has reached times and a
                    // set is stored under that name. With times 0, a second call for T_ABC returns
                    // the stored set; with times 1, the first pass tries T_ABC_1 and the next pass
                    // returns it if it exists.
                    if (i == 0 && subTime == times && allColumnAlias.ContainsKey(columnAliasCopy))
                    {
                        return allColumnAlias[columnAliasCopy];
                    }
                    else
                    {
                        subTime++;
                    }

                    int offsetFix = i == 0 ? 1 : 0;
                    // Works out how many table characters to drop so the number still fits in 30.
                    // The id alias counts its extra underscore through offsetFix; the other
                    // aliases already count '&' in len. Example: len 30 and number 1 on a suffix
                    // alias give 1 + 0 + 30 - 30 = 1 character removed.
                    int addOffset = ((subTime.ToString()).Length + offsetFix) + len - 30;
                    addOffset = addOffset < 0 ? 0 : addOffset;
                    if (i == 0)
                    {
                        // The candidate is always rebuilt from the same base in tblStr, so each
                        // pass tries the next number instead of stacking suffixes.
                        strColumnAlias[i] = tblStr[0].Substring(0, partLen - addOffset) + "_" + subTime.ToString();
                    }
                    else
                    {
                        // For suffix aliases the number goes right after the '&'. T_ABC&TbName
                        // conflicting once becomes T_ABC&1TbName, which ends up as T_ABC_1TbName.
                        strColumnAlias[i] = tblStr[0].Substring(0, partLen - addOffset) + "&" + subTime.ToString() + tblStr[1];
                    }
                    columnAliasCopy = strColumnAlias[i].Replace('&', '_');
                    if (i == 0)
                    {
                        // An id alias equal to a real table name is refused. Such an alias would
                        // become a key that WithHis2 and GeneralLineTempTable look up by table
                        // name, making that table look already handled.
                        isBasicTbl = lstAllTbNumber.Contains(columnAliasCopy);
                    }
                }

                strColumnAlias[i] = columnAliasCopy;
            }

            // Stored under the final id alias, which is also the output column name and the value
            // kept in Line.LstTbNumberAlias.
            allColumnAlias[strColumnAlias[0]] = strColumnAlias;
            return strColumnAlias;
        }

        /// <summary>
        /// 删除临时表
        /// </summary>
        /// <param name="hs"></param>
        private void DropTempTable(HashSet<string> hs)
        {
            // The drop is handed to MainWorker.QuequeTask, and failures are only logged; the set
            // is captured by the closure, so callers pass a set they no longer change.
            MainWorker.QuequeTask(this.Context, () =>
            {
                TemporaryTableUtil.DropTable(this.Context, hs);
            }, (ar) =>
            {
                if (!ar.Success && ar.Exception != null)
                {
                    Logger.Error("横向输出节点数据，删除临时表出错", ar.Message, ar.Exception);
                }
            });
        }

        /// <summary>
        /// 创建临时表名
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        private string CreateTempTableName(Context ctx)
        {
            // Gives names of 3 + 27 = 30 characters: "tmp" plus the first 27 hex digits of a
            // sequential GUID, in upper case.
            String str = "tmp" + SequentialGuid.NewNativeGuid().ToString("N").Substring(0, 27);
            return str.ToUpperInvariant();
        }

        /// <summary>
        /// 取关联关系表 
        /// </summary>
        /// <param name="tempInstEntry">结点临时表名</param>
        /// <param name="allTbNumbers">该关联关系出现的表</param>
        private void GetAllTbNumber(string tempInstEntry, ref HashSet<string> allTbNumbers)
        {
            // Adds each distinct non-empty target table of the link rows into the caller's set, so
            // the set ends up holding requested and linked tables together.
            string sql = string.Format("SELECT DISTINCT FTTableName FROM {0} WHERE  FTTableName  !='' ", tempInstEntry);
            DBService dbService = new DBService();

            using (IDataReader reader = dbService.ExecuteReader(this.Context, sql))
            {
                while (reader.Read())
                {
                    string tableName = ObjectUtils.Object2String(reader["FTTableName"]);
                    if (!string.IsNullOrWhiteSpace(tableName) && !allTbNumbers.Contains(tableName))
                    {
                        allTbNumbers.Add(tableName);
                    }
                }
            }
        }
    }
}
