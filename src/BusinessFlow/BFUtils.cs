/*
 * Turns id lists into indexed session temporary tables and builds small parameterized SQL filter
 * fragments. Each CreateTempTbWithCardinality overload dedupes its ids and passes them to the
 * matching CreateIdsTemplateTable overload, which creates the table, bulk-inserts the rows and
 * indexes FID. GetSQLCardinality then wraps the table in a SELECT whose hint carries the row
 * count. The equality filters each return a SQL fragment paired with its parameter, and callers
 * append both to their own query. BFLogger.Info takes a subsystem and a message and does nothing
 * with them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.Core.BusinessFlow;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core;

namespace Kingdee.BOS.App.Core.BusinessFlow
{
    /// <summary>
    /// 出错反写初始化
    /// </summary>
    internal class BFUtils
    {
        /// <summary>
        /// Builds a localized message that names the rule and shows its Id, so an error can be
        /// traced to a specific write-back rule.
        /// </summary>
        public static string GetExprssionTip(WriteBackRuleElement rule)
        {
            return string.Format(ResManager.LoadKDString("出错反写规则： 名称为{0}，内码为{1}", "00215132030033978", SubSystemType.BOS),
                            rule.Name.ToString(), rule.Id);
        }

        /// <summary>
        /// 创建临时表并返回一条带基数的从该临时表中取ID的SQL,(整型[去重]
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="ids">待插入的临时数据集合</param>
        /// <param name="tableName">临时表名</param>
        /// <returns>创建的临时表名及取ID的SQL</returns>
        public static System.Tuple<string, string> CreateTempTbWithCardinality(Context ctx, IEnumerable<long> ids, string tableName = null)
        {
            // Materializing the distinct ids once means the rows inserted and the count in the
            // hint come from the same list, without enumerating the source twice. For example, {5,
            // 5, 7} inserts 2 rows and produces cardinality 2.
            ids = ids.Distinct().ToList();
            string tempTableName = CreateIdsTemplateTable(ctx, ids, tableName);
            // The returned tuple gives the table name as Item1 and the SELECT as Item2, so callers
            // can join on the SQL and still know which table they filled.
            string strSql = GetSQLCardinality(ids.Count(), tempTableName);
            return System.Tuple.Create(tempTableName, strSql);
        }

        /// <summary>
        /// 创建临时表并返回一条带基数的从该临时表中取ID的SQL,（非整型去重
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="ids">待插入的临时数据集合</param>
        /// <param name="tableName">临时表名</param>
        public static System.Tuple<string, string> CreateTempTbWithCardinality(Context ctx, IEnumerable<string> ids, string tableName = null)
        {
            ids = ids.Distinct().ToList();
            string tempTableName = CreateIdsTemplateTable(ctx, ids, tableName);
            string strSql = GetSQLCardinality(ids.Count(), tempTableName);
            return System.Tuple.Create(tempTableName, strSql);
        }

        /// <summary>
        /// 创建临时表（BIGINI）
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="ids"></param>
        /// <param name="tableName"></param>
        /// <returns></returns>
        private static string CreateIdsTemplateTable(Context ctx, IEnumerable<long> ids, string tableName)
        {
            // If no name is given, all callers share the default name for integer ids, and the
            // session table mechanism creates the actual table from it.
            if (string.IsNullOrWhiteSpace(tableName))
            {
                tableName = "TM_BF_BOSINTID";
            }

            // Everything after this line uses the name returned here. The index name below uses
            // the requested name instead.
            var tempTableName = DBUtils.CreateSessionTemplateTable(ctx, tableName, "(FID BIGINT)");
            DataTable idsTb = new DataTable(tempTableName);
            DataColumn fkIdCol = new DataColumn();
            fkIdCol.DataType = Type.GetType("System.Int64");
            fkIdCol.ColumnName = "FID";
            idsTb.Columns.Add(fkIdCol);

            // Loading inside BeginLoadData/EndLoadData suspends notifications and constraint
            // checks. Passing true to LoadDataRow accepts each row as it is added, so the table
            // holds only plain rows for the bulk insert.
            idsTb.BeginLoadData();
            foreach (var id in ids)
            {
                idsTb.LoadDataRow(new object[] { id }, true);
            }
            idsTb.EndLoadData();

            string sql = string.Format("INSERT INTO {0} (FID) VALUES (@FID)", tempTableName);
            DBUtils.BulkInserts(ctx, sql, string.Empty, idsTb);
            // The index on FID is created after the rows are loaded, so the insert does not
            // maintain it row by row.
            DBUtils.CreateSessionTemplateTableIndex(ctx, string.Format("CREATE INDEX IDX_{0} ON {1}(FID) ", tableName, tempTableName));
            return tempTableName;
        }

        /// <summary>
        /// 创建临时表（VARCHAR）
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="ids"></param>
        /// <param name="tableName"></param>
        /// <returns></returns>
        private static string CreateIdsTemplateTable(Context ctx, IEnumerable<string> ids, string tableName)
        {
            // Same steps as the long overload, but the FID column is VARCHAR(36) and the default
            // name is different.
            if (string.IsNullOrWhiteSpace(tableName))
            {
                tableName = "TM_BF_BOSSTRINGID";
            }

            var tempTableName = DBUtils.CreateSessionTemplateTable(ctx, tableName, "(FID VARCHAR(36))");
            DataTable idsTb = new DataTable(tempTableName);
            DataColumn fkIdCol = new DataColumn();
            fkIdCol.DataType = Type.GetType("System.String");
            fkIdCol.ColumnName = "FID";
            idsTb.Columns.Add(fkIdCol);

            idsTb.BeginLoadData();
            foreach (var id in ids)
            {
                idsTb.LoadDataRow(new object[] { id }, true);
            }
            idsTb.EndLoadData();

            string sql = string.Format("INSERT INTO {0} (FID) VALUES (@FID)", tempTableName);
            DBUtils.BulkInserts(ctx, sql, string.Empty, idsTb);
            DBUtils.CreateSessionTemplateTableIndex(ctx, string.Format("CREATE INDEX IDX_{0} ON {1}(FID) ", tableName, tempTableName));
            return tempTableName;
        }

        /// <summary>
        /// 返回一条带基数的SQL
        /// </summary>
        /// <param name="count"></param>
        /// <param name="tempTableName"></param>
        /// <returns></returns>
        private static string GetSQLCardinality(int count, string tempTableName)
        {
            return string.Format(" select /*+ cardinality(b {0})*/ FID from {1} b  ", count, tempTableName);
        }

        /// <summary>
        /// 返回sql条件
        /// </summary>
        /// <param name="pkFieldName"></param>
        /// <param name="pkId"></param>
        /// <returns></returns>
        public static Tuple<string, SqlParam> GetEqualsFilter(string pkFieldName,long pkId )
        {
            // pkFieldName goes straight into the SQL text, and only the value is sent as a
            // parameter. For example, ("FBILLID", 100) gives " FBILLID = @FID " with an Int64
            // value of 100. Both GetEqualsFilter overloads use @FID, so two of them cannot share
            // one statement.
            var paramName = "@FID";
            var sql = string.Format(" {0} = {1} ", pkFieldName, paramName);
            SqlParam sqlP = new SqlParam(paramName, KDDbType.Int64, pkId);
            return Tuple.Create(sql, sqlP);
        }

        public static Tuple<string, SqlParam> GetEqualsFilter(string pkFieldName, string pkId)
        {
            var paramName = "@FID";
            var sql = string.Format(" {0} = {1} ", pkFieldName, paramName);
            SqlParam sqlP = new SqlParam(paramName, KDDbType.AnsiString, pkId);
            return Tuple.Create(sql, sqlP);
        }

        public static Tuple<string, SqlParam> GetNotEqualsFilter(string pkFieldName, string pkId)
        {
            // The parameter name @FNOTID differs from @FID, so this filter can be combined with
            // one equality filter in a single query.
            var paramName = "@FNOTID";
            var sql = string.Format(" {0} != {1} ", pkFieldName, paramName);
            SqlParam sqlP = new SqlParam(paramName, KDDbType.AnsiString, pkId);
            return Tuple.Create(sql, sqlP);
        }
    }

    internal class BFLogger
    {
        public static void Info(string subSystem, string message)
        {
            // 暂时不记载该日志信息，该日志信息再流程极限测试时，会急剧上升
        }
    }
}
