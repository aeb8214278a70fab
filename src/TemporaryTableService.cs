/*
 * Hands out unique temporary table names, records each one in the registry table
 * T_BAS_TEMPORARYTABLENAME under the caller's user token, and later removes both the tables and
 * their registry rows. Names are registered in a new transaction of their own, so the registry row
 * commits even if the caller's work rolls back. Callers flag names they are done with by setting
 * FPROCESSTYPE to 1. The scheduled Run then deletes registry rows whose tables are already gone
 * and drops registered tables that are a day old, or flagged and at least eight hours old, plus
 * stale views. TemporaryTableService mostly delegates to the static TemporaryTableUtil and caches
 * the pending-deletion count in a user parameter.
 */
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Log;
using Kingdee.BOS.Resource;
using Kingdee.BOS.SQL;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Transactions;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.App;
using Kingdee.BOS.App.Core.DataBase;
using System.Data.Common;
using Oracle.DataAccess.Client;

namespace Kingdee.BOS.App.Core
{   
    /// <summary>
    /// 临时表调度服务
    /// </summary>
    public class TemporaryTableService : ITemporaryTableService, IScheduleService
    {
        /// <summary>
        /// 删除临时表记录
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        public bool DeleteTemporaryTableName(Context ctx)
        {
            // Only flags the caller's registry rows through the token-wide overload. The tables
            // stay until a later cleanup run picks them up.
            return TemporaryTableUtil.DeleteTemporaryTableName(ctx);
        }

        /// <summary>
        /// 删除所有临时表
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        public bool DropAllTemporaryTable(Context ctx)
        {
            // Follows the same path as Run. The bool is false when cleanup stopped on an error,
            // and that error has already been logged by the utility.
            return TemporaryTableUtil.DropAllTemporaryTable(ctx);
        }

        #region IScheduleService Members

        /// <summary>
        /// 执行过期临时表清理
        /// </summary>
        /// <param name="ctx">用户上下文</param>
        /// <param name="schedule">调度对象</param>
        public void Run(Context ctx, Schedule schedule)
        {
            // The result is discarded, so a scheduled run that fails shows up only in the log.
            TemporaryTableUtil.DropAllTemporaryTable(ctx);
        }

        /// <summary>
        /// Each name is formatted straight into the SQL text, so names that fail IsSafeTableName
        /// are skipped without an error. For example, "TMPAB_1" passes but "A;B" is dropped from
        /// the list. The registry rows for these tables are not touched here.
        /// </summary>
        public void DropTable(Context ctx, HashSet<string> tableName)
        {
            if (tableName == null || tableName.Count == 0)
            {
                return;
            }
            List<string> dropsql = new List<string>();
            foreach (var item in tableName)
            {
                if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(item) && TemporaryTableUtil.IsSafeTableName(item))
                {
                    dropsql.Add(string.Format(@"IF EXISTS (SELECT 1 FROM KSQL_USERTABLES WHERE KSQL_TABNAME ='{0}') 
                                        BEGIN
	                                        Truncate table {0}
	                                        Drop table {0}
                                        END", item));
                }
            }
            // When every name was filtered out, this returns before any call reaches the database.
            if (dropsql.Count == 0)
            {
                return;
            }
            //批量执行BOS的SQL
            DBUtils.ExecuteBatch(ctx, dropsql, 500);
        }
        #endregion
        /// <summary>
        /// 计算需要删除临时表个数
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        public int CountNeedDeleteTemporaryTable(Context ctx)
        {
            // Queries the database on every call, unlike GetNeedDeleteTemporaryTableCount, which
            // serves a cached value.
            return TemporaryTableUtil.CountNeedDeleteTemporaryTable(ctx);
        }

        /// <summary>
        /// 获取估算的需要删除临时表的数量
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        public int GetNeedDeleteTemporaryTableCount(Context ctx, bool isRefresh = false)
        {
            // Returns the cached count while it is younger than GetRefreshTimeSpan. Otherwise it
            // recounts and writes the new count and time back to the same parameter slot.
            int result = 0;
            JSONObject jsonData = null;
            // With isRefresh set, jsonData stays null, so the object saved below holds only the
            // two count keys. Any other keys stored under this parameter are dropped.
            if (!isRefresh)
            {
                // This uses the same key and arguments as the Save below, so the two calls read
                // and write one cache slot.
                string strValue = ServiceFactory.GetUserParameterService(ctx).Load(ctx, "TEMPORARYTABLE", -1, "TEMPORARYTABLE");
                if (!string.IsNullOrEmpty(strValue))
                {
                    try
                    {
                        jsonData = JSONObject.Parse(strValue);
                        // If either key is missing, the code falls through to a recount. A parsed
                        // object that lacks the keys is kept, and its other keys are saved again.
                        if (jsonData.ContainsKey("CountRefreshTime") && jsonData.ContainsKey("NeedDeleteCount"))
                        {
                            // A stored value that is not a DateTime, or a count that is not an
                            // int, throws here. The catch logs it and a recount follows.
                            DateTime theDateTime = (DateTime)jsonData["CountRefreshTime"];
                            result = int.Parse(jsonData["NeedDeleteCount"].ToString());
                            var span = GetRefreshTimeSpan();
                            // Example with the default 20-minute span: a count stored at 10:00 is
                            // returned at 10:15, but a call at 10:25 recounts.
                            if (theDateTime.Add(span) > DateTime.Now)
                            {
                                return result;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Debug("BOS", string.Format("the temporary table json string parameter parse to json object is error.json string:{0},message:{1}", strValue, ex.Message));
                    }
                }
            }
            // This is reached on refresh, on a missing or expired cache, or on a parse error. The
            // value read at the cache check is overwritten.
            result = TemporaryTableUtil.CountNeedDeleteTemporaryTable(ctx);
            if (jsonData == null)
            {
                jsonData = new JSONObject();
            }

            // Local time is stored because the freshness check above compares against
            // DateTime.Now.
            jsonData["CountRefreshTime"] = DateTime.Now;
            jsonData["NeedDeleteCount"] = result;
            ServiceFactory.GetUserParameterService(ctx).Save(ctx, "TEMPORARYTABLE", -1, jsonData.ToJSONString(), "TEMPORARYTABLE", true);

            return result;
        }

        /// <summary>
        /// 获取需要间隔多少时间刷新需要临时表总数
        /// </summary>
        /// <returns></returns>
        private TimeSpan GetRefreshTimeSpan()
        {
            // The default interval is 20 minutes when the setting is missing or not an integer.
            var result = new TimeSpan(0, 20, 0);

            string strSetValue = KDConfiguration.Current.GetAppSettingItemValue("TemporaryTableCountRefreshTimeSpan");
            if (!string.IsNullOrEmpty(strSetValue))
            {
                int minutes = 0;
                // "5" gives 5 minutes, and "90" normalises to 1 hour 30 minutes. A value of 0 or
                // below makes the cached timestamp never newer than now, so every call recounts.
                if (int.TryParse(strSetValue, out minutes))
                {
                    result = new TimeSpan(0, minutes, 0);
                }
            }

            return result;
        }
    }

    #region

    public static class TemporaryTableUtil
    {
        /// <summary>
        ///记录临时表的表名称
        /// </summary>
        const string stemporarytablename = "T_BAS_TEMPORARYTABLENAME";
        /// <summary>
        /// 获取临时表名称，如果所涉及操作需要使用该临时表，请获取该临时表名称后再开启事务
        /// </summary>
        /// <param name="ctx">上下文用户</param>
        /// <returns></returns>
        public static string CreateTemporaryTableName(Context ctx)
        {
            // A null context returns an empty string and registers nothing.
            if (ctx == null) { return ""; }
            // The "N" format gives 32 hex digits, and 27 are kept. With "tmp" that makes 30
            // characters, upper-cased to "TMP…". This matches the 30-character TMP view pattern
            // used in cleanup.
            string tablename = "tmp" + SequentialGuid.NewNativeGuid().ToString("N").Substring(0, 27);
            tablename = tablename.ToUpperInvariant();
            //插入临时表信息， 在项目表上标记临时表名
            string sql = "INSERT INTO T_BAS_TEMPORARYTABLENAME(FTABLENAME,FUSERTOKEN,FUSERTRANSACTIONID) VALUES(@FTABLENAME,@FUSERTOKEN,@FUSERTRANSACTIONID)";
            List<SqlParam> parameters = new List<SqlParam>();
            parameters.Add(new SqlParam("@FTABLENAME", DbType.AnsiString, tablename));
            parameters.Add(new SqlParam("@FUSERTOKEN", DbType.AnsiString, ctx.UserToken));
            parameters.Add(new SqlParam("@FUSERTRANSACTIONID", DbType.AnsiString, GetUserTransactionId(ctx)));
            // RequiresNew commits the registry row on its own. This is why the summary says to
            // fetch the name before opening the caller's transaction: a rollback there leaves the
            // row for cleanup to find.
            using (KDTransactionScope tscope = new KDTransactionScope(TransactionScopeOption.RequiresNew))
            {
                try
                {
                    DBUtils.Execute(ctx, sql, parameters);
                    tscope.Complete();
                }
                catch (Exception ex)
                {
                    tablename = "";
                    throw ex;
                }
            }
            return tablename;
        }

        /// <summary>
        /// Every context gets the same single-space value, so FUSERTRANSACTIONID never tells one
        /// caller's rows apart from another's.
        /// </summary>
        private static string GetUserTransactionId(Context ctx)
        {
            return " ";
        }
       
        /// <summary>
        /// 获取临时表名称，如果所涉及操作需要使用该临时表，请获取该临时表名称后再开启事务
        /// </summary>
        /// <param name="ctx">上下文用户</param>
        /// <param name="prefixItems">临时表名称前辍</param>
        //  <param name="prefixAsTableName">表示行条值是否作为表名，prefixTable为True则prefixItems='临时表名称',否则为 前辍，默认值为False</param>
        public static Dictionary<string, string> CreateTemporaryTableName(Context ctx, string[] prefixItems, bool prefixAsTableName = false)
        {
            // Maps each prefix to an upper-cased table name. All names are registered in one
            // batch, and an empty dictionary is returned for a null context.
            Dictionary<string, string> table = new Dictionary<string, string>();
            if (ctx == null) { return table; }
            // One GUID suffix is shared by every prefix in the call. In table-name mode the suffix
            // is empty and the prefixes themselves become the names.
            string tablename = prefixAsTableName ? "" : SequentialGuid.NewNativeGuid().ToString("N").Substring(0, 27);
            foreach (var prefix in prefixItems)
            {
                if (prefixAsTableName)
                {
                    // In table-name mode a null or empty entry throws KDException before anything
                    // is registered.
                    if (String.IsNullOrEmpty(prefix))
                    {
                        throw new KDException("###", ResManager.LoadKDString("prefixAsTableName为True时，必须指定表名！", "002002030008161", SubSystemType.BOS, new object[0]));
                    }
                    // Keys are the prefixes, so a duplicate prefix overwrites its earlier entry
                    // and is registered once.
                    table[prefix] = prefix;
                }
                else
                {
                    // With at most 3 prefix characters plus the 27-character suffix, a name stays
                    // within 30 characters.
                    if (prefix.Length > 3) throw new KDException("###", ResManager.LoadKDString("表名前辍长充不能是大于3！", "002002030008164", SubSystemType.BOS, new object[0]));
                    // Example with suffix X: "AB" gives "ABX". An empty or whitespace prefix gives
                    // "X" alone, still keyed by the original prefix.
                    if (!string.IsNullOrWhiteSpace(prefix))
                    {
                        table[prefix] = prefix + tablename;
                    }
                    else
                    {
                        table[prefix] = tablename;
                    }
                }
                // Only the value is upper-cased; the keys keep the caller's casing for lookup.
                table[prefix] = table[prefix].ToUpperInvariant();
            }
            // An empty prefixItems array leaves no names, and the registration method rejects that
            // with ArgumentNullException.
            if (!InternalCreateTemporaryTableName(ctx, table.Values.ToList()))
            {
                table.Clear();
            }
            return table;
        }

        /// <summary>
        /// 获取临时表名称
        /// </summary>
        /// <param name="ctx">上下文用户</param>
        /// <param name="count">临时表名的个数</param>
        public static string[] CreateTemporaryTableName(Context ctx, int count)
        {

            // A null context returns null here, not an empty array as the other overloads do.
            if (ctx == null) { return null; }
            // A count of 0 leads to ArgumentNullException from the registration method, and a
            // negative count throws when the array is created.
            var tabNames = new string[count];
            string tablename = string.Empty;
            //获取临时表名称
            for (int i = 0; i < count; i++)
            {

                // Each name gets a fresh GUID, unlike the prefix overload, which shares one
                // suffix.
                tablename = "tmp" + SequentialGuid.NewNativeGuid().ToString("N").Substring(0, 27);
                tabNames[i] = tablename.ToUpperInvariant();
            }

            if (!InternalCreateTemporaryTableName(ctx, tabNames.ToList()))
            {
                tabNames = new string[0];
            }
            return tabNames;
        }

        /// <summary>
        /// 插入临时表记录表
        /// </summary>
        /// <param name="ctx">上下文用户</param>
        /// <param name="lstTableNames">临时表名称</param>
        /// <returns></returns>
        internal static bool InternalCreateTemporaryTableName(Context ctx, List<string> lstTableNames)
        {
            // An empty or null list throws ArgumentNullException. The method otherwise returns
            // true or propagates the database exception, so callers see false only through their
            // own checks.
            if (lstTableNames == null || lstTableNames.Count <= 0) throw new ArgumentNullException(ResManager.LoadKDString("表名不能为空", "002002030008167", SubSystemType.BOS, new object[0]));
            //插入临时表信息， 在项目表上标记临时表名
            string sql = "INSERT INTO T_BAS_TEMPORARYTABLENAME(FTABLENAME,FUSERTOKEN,FUSERTRANSACTIONID) VALUES(@FTABLENAME,@FUSERTOKEN,@FUSERTRANSACTIONID)";
            // Builds an in-memory copy of the rows, with the table name and string columns
            // mirroring the INSERT. It is handed to the SQL Server bulk path.
            DataTable table = new DataTable(stemporarytablename.ToUpperInvariant());

            DataColumn tempcoumn = new DataColumn();
            tempcoumn.DataType = System.Type.GetType("System.String");
            tempcoumn.ColumnName = "FTABLENAME";
            table.Columns.Add(tempcoumn);

            tempcoumn = new DataColumn();
            tempcoumn.DataType = System.Type.GetType("System.String");
            tempcoumn.ColumnName = "FUSERTOKEN";
            table.Columns.Add(tempcoumn);

            tempcoumn = new DataColumn();
            tempcoumn.DataType = System.Type.GetType("System.String");
            tempcoumn.ColumnName = "FUSERTRANSACTIONID";
            table.Columns.Add(tempcoumn);
            DataRow tempRow;
            foreach (string lstTableName in lstTableNames)
            {
                tempRow = table.NewRow();
                tempRow["FTABLENAME"] = lstTableName;
                tempRow["FUSERTOKEN"] = ctx.UserToken;
                tempRow["FUSERTRANSACTIONID"] = GetUserTransactionId(ctx);
                table.Rows.Add(tempRow);
            }
            // RequiresNew keeps the whole batch apart from any ambient transaction. If a statement
            // fails, Complete is skipped and none of the rows commit.
            using (KDTransactionScope tscope = new KDTransactionScope(TransactionScopeOption.RequiresNew))
            {
                try
                {
                    // Rows are bulk inserted on SQL Server. On any other database type, each row
                    // is inserted with its own statement.
                    if (ctx.DatabaseType == DatabaseType.SqlServer)
                    {
                        //sqlserver 改用批量插入
                        DBUtils.BulkInserts(ctx, sql, "", table);
                    }
                    else
                    {
                        // Each name is a separate parameterised INSERT, run inside the same new
                        // transaction as the rest.
                        foreach (string itemName in lstTableNames)
                        {
                            List<SqlParam> parameters = new List<SqlParam>();
                            parameters.Add(new SqlParam("@FTABLENAME", DbType.AnsiString, itemName));
                            parameters.Add(new SqlParam("@FUSERTOKEN", DbType.AnsiString, ctx.UserToken));
                            parameters.Add(new SqlParam("@FUSERTRANSACTIONID", DbType.AnsiString, GetUserTransactionId(ctx)));
                            DBUtils.Execute(ctx, sql, parameters);
                        }
                    }
                    tscope.Complete();
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }

            return true;
        }

        /// <summary>
        /// 表名只允许字母、数字、下划线、#和$
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <returns></returns>
        internal static bool IsSafeTableName(string tableName)
        {
            // In .NET, \w covers Unicode letters, digits and underscore. So "TMP_1#$" passes,
            // while "A B", "A'B" and "" fail. DropTable relies on this before formatting names
            // into SQL.
            return !string.IsNullOrEmpty(tableName) && Regex.IsMatch(tableName, @"^[\w#$]+$");
        }

        #region 标记删除  
        /// <summary>
        /// Wraps the name in a one-element array so both overloads share the same update.
        /// </summary>
        public static bool DeleteTemporaryTableName(Context ctx, string tablename)
        {
            return DeleteTemporaryTableName(ctx, new string[] { tablename });
        }

        /// <summary>
        /// 标记删除临时表--事务中使用
        /// </summary>
        /// <param name="ctx">上下文用户</param>
        /// <param name="tablenames">临时表名</param>
        /// <returns>true成功 false 不成功</returns>
        public static bool DeleteTemporaryTableName(Context ctx, string[] tablenames)
        {
            // A null context or an empty array counts as success and no database call is made.
            if (ctx == null || tablenames.Length == 0) return true;
            bool result = false;

            // The generated fragment is followed by "where b.FId=FTABLENAME", so it reads the @ids
            // values under alias b. Its cardinality uses the distinct count to match the distinct
            // array below.
            string wherestr = StringUtils.GetSqlWithCardinality(tablenames.Distinct().Count(), "@ids", 2, false);
            // Only rows still at FPROCESSTYPE 0 change, so marking the same name twice leaves it
            // flagged as before.
            string update_sql = @"UPDATE  T_BAS_TEMPORARYTABLENAME SET FPROCESSTYPE=1 WHERE EXISTS    ( " + wherestr + @"  where b.FId=FTABLENAME) AND FPROCESSTYPE=0";

            var p_ids = new SqlParam("@ids", KDDbType.udt_varchartable, tablenames.Distinct().ToArray());

            // The flag commits in its own transaction, even when the caller's surrounding
            // transaction later rolls back.
            using (KDTransactionScope tscope = new KDTransactionScope(TransactionScopeOption.RequiresNew))
            {
                try
                {
                    DBUtils.Execute(ctx, update_sql, p_ids);
                    tscope.Complete();
                    result = true;
                }
                catch
                {
                    // Any database error is swallowed and reported only as false.
                    result = false;
                }
            }
            return result;
        }

        /// <summary>
        /// 删除临时表名 
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <returns></returns>
        public static bool DeleteTemporaryTableName(Context ctx)
        {
            if (ctx == null) return true;
            bool result = false;

            // Flags every unprocessed row registered under this user token, whichever call created
            // it.
            string update_sql = @"UPDATE  T_BAS_TEMPORARYTABLENAME SET FPROCESSTYPE=1 WHERE FUSERTOKEN=@FUSERTOKEN AND FPROCESSTYPE=0";

            using (KDTransactionScope tscope = new KDTransactionScope(TransactionScopeOption.RequiresNew))
            {
                try
                {
                    DBUtils.Execute(ctx, update_sql, new SqlParam("@FUSERTOKEN", DbType.String, ctx.UserToken));
                    tscope.Complete();
                    result = true;
                }
                catch
                {
                    result = false;
                }
            }
            return result;
        }
        #endregion

        #region 删除过期临时表
        /// <summary>
        /// 删除过期一天临时表
        /// </summary>
        /// <param name="ctx"></param>
        private static bool DropTemporaryTableWithDate(Context ctx)
        {
            // Cleans the registry first, then builds both statement lists before running any of
            // them. A failure in table drops skips the view drops as well.
            try
            {
                if (ctx == null) return false;
                // Removes registry rows whose tables no longer exist. Rows for tables dropped in
                // this run remain until ClearConflictInfo removes them on a later run.
                ClearConflictInfo(ctx);
                List<string> lTablesql = GetNeedDeleteTableSql(ctx);
                List<string> lViewsql = GetNeedDeleteViewSql(ctx);
                // Suppress runs the DDL outside any ambient transaction, so each drop that
                // succeeds stands even if a later one fails.
                using (KDTransactionScope tscope = new KDTransactionScope(TransactionScopeOption.Suppress))
                {
                    try
                    {
                        DBUtils.ExecuteBatch(ctx, lTablesql, 100);
                        DBUtils.ExecuteBatch(ctx, lViewsql, 100);
                    }
                    catch (OracleException ex)
                    {
                        // For these two Oracle error numbers the run ends quietly with false.
                        // Other Oracle errors reach the outer catch, which logs them and also
                        // returns false.
                        if (ex.Errors[0].Number == 942 || ex.Errors[0].Number == 54)
                        {
                            return false;
                        }
                        else
                        {
                            throw;
                        }
                    }
                }//end using
                return true;
            }
            catch (Exception ex)
            {
                Logger.Info("BOS", "run clear temporary table is error.msg:" + ex.Message);
                Logger.Debug("BOS", string.Format("run clear temporary table is error.stack:{0}", ex.ToString()));
                return false;
            }
        }

        /// <summary>
        /// A registered table is selected when it was created at least a day ago, or when it is
        /// flagged and was created at least eight hours ago. SQL Server takes up to 200 names;
        /// other databases take up to 100.
        /// </summary>
        private static List<string> GetNeedDeleteTableSql(Context ctx)
        {
            string sql1 = string.Empty;
            string sql2 = string.Empty;
            string sqlTemp = string.Empty;
            if (ctx.DatabaseType == DatabaseType.SqlServer)
            {
                sql1 = @"/*dialect*/SELECT  TOP 200 T.NAME AS FTABLENAME  FROM sys.objects T with(nolock)  WHERE T.TYPE='U' AND
                             EXISTS(SELECT 1 FROM T_BAS_TEMPORARYTABLENAME   with(nolock)
                            WHERE FTABLENAME=T.NAME  AND
                                  (FCREATEDATE <= getdate()-1 OR (FPROCESSTYPE=1 and FCREATEDATE <= dateadd(hour,-8, getdate())))) ";
                // When the provider returns a table name, its FTABLENAME rows are read first under
                // the same age rules and share the 200-name cap.
                sqlTemp = Kingdee.BOS.App.Core.DataBase.SqlServerTempTblTopSizeProvider.Instance.GetTopSizeRecordTableName(ctx);
                if (!StringUtils.IsEmpty(sqlTemp))
                {
                    sql2 = string.Format(@"/*dialect*/SELECT  TOP 200 T.FTABLENAME AS FTABLENAME  FROM {0} T with(nolock)  WHERE 
                             EXISTS(SELECT 1 FROM T_BAS_TEMPORARYTABLENAME   with(nolock)
                            WHERE FTABLENAME=T.FTABLENAME  AND
                                  (FCREATEDATE <= getdate()-1 OR (FPROCESSTYPE=1 and FCREATEDATE <= dateadd(hour,-8, getdate())))) ", sqlTemp);
                }
            }
            else
            {
                // This branch reads the Oracle dictionary views USER_TABLES and USER_VIEWS. A
                // registered view name therefore also receives TRUNCATE TABLE and DROP TABLE
                // statements.
                sql1 = @"/*dialect*/
                        WITH T AS (
                        SELECT TABLE_NAME TABLE_NAME FROM USER_TABLES 
                        UNION 
                        SELECT VIEW_NAME TABLE_NAME FROM USER_VIEWS) 
                        SELECT T.TABLE_NAME FTABLENAME FROM  T
                        WHERE ROWNUM<=100 AND EXISTS (SELECT 1 FROM T_BAS_TEMPORARYTABLENAME 
                            WHERE (FTABLENAME = T.TABLE_NAME
                            AND (FCREATEDATE <=sysdate-1  OR (FPROCESSTYPE=1 and FCREATEDATE <= (sysdate - interval '8' hour )))))";
            }

            List<string> lDropsql = new List<string>();

            // Counts the tables added on SQL Server across both readers, so the second reader
            // stops once the shared cap is reached.
            int i = 0;
                
            if (!StringUtils.IsEmpty(sqlTemp) && ctx.DatabaseType == DatabaseType.SqlServer)
            {
                using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql2))
                {
                    while (reader.Read())
                    {
                        // Each table adds two statements, so 200 tables yield 400 entries.
                        lDropsql.Add(" TRUNCATE TABLE " + reader["FTABLENAME"].ToString());
                        lDropsql.Add(" DROP TABLE " + reader["FTABLENAME"].ToString());
                        i++;
                    }
                }
            }

            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql1))
            {
                if (ctx.DatabaseType == DatabaseType.SqlServer)
                {
                    while (reader.Read())
                    {
                        lDropsql.Add(" TRUNCATE TABLE " + reader["FTABLENAME"].ToString());
                        lDropsql.Add(" DROP TABLE " + reader["FTABLENAME"].ToString());
                        i++;
                        // Example: if the provider query returned 150 tables, this loop adds at
                        // most 50 more before breaking.
                        if (i >= 200) break;
                    }
                }
                else
                {
                    while ((reader.Read()))
                    {
                        // The dialect marker and purge apply to every database other than SQL
                        // Server.
                        lDropsql.Add("/*dialect*/TRUNCATE TABLE " + reader["FTABLENAME"].ToString());
                        lDropsql.Add("/*dialect*/DROP TABLE " + reader["FTABLENAME"].ToString() + " purge");
                    }
                }
            }

            return lDropsql;
        }

        /// <summary>
        /// 获取需要删除的临时表的数量
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        public static int CountNeedDeleteTemporaryTable(Context ctx)
        {
            // Flagged rows count here regardless of age and there is no row cap. The figure can
            // therefore exceed what one cleanup run drops.
            string sql = string.Empty;
            if (ctx.DatabaseType == DatabaseType.SqlServer)
            {
                sql = @"/*dialect*/
SELECT count(T.NAME) AS COUNT_DEL
FROM
  sys.objects T with(nolock)
WHERE
  T.TYPE='U'
  AND
  EXISTS (SELECT 1
          FROM
            T_BAS_TEMPORARYTABLENAME with(nolock)
          WHERE
            FTABLENAME = T.NAME
            AND (FCREATEDATE <= getdate() - 1
            OR FPROCESSTYPE = 1))  ";
            }
            else if (ctx.DatabaseType == DatabaseType.MySql)
            {
                // MySQL limits the match to tables in the current schema.
                sql = @"/*dialect*/ SELECT count(T.TABLE_NAME) AS COUNT_DEL FROM INFORMATION_SCHEMA.TABLES T
                                    WHERE TABLE_SCHEMA = SCHEMA() and EXISTS (SELECT 1 FROM T_BAS_TEMPORARYTABLENAME
                                                   WHERE FTABLENAME = T.TABLE_NAME AND (FCREATEDATE <= sysdate() - 1 OR FPROCESSTYPE = 1)); ";
            }
            else if (ctx.DatabaseType == DatabaseType.PostgreSql)
            {
                // PostgreSQL applies no schema filter, so a matching name in any schema listed in
                // INFORMATION_SCHEMA.TABLES is counted.
                sql = @"/*dialect*/ SELECT count(T.TABLE_NAME) AS COUNT_DEL FROM INFORMATION_SCHEMA.TABLES T
                                    WHERE EXISTS (SELECT 1 FROM T_BAS_TEMPORARYTABLENAME
                                                   WHERE FTABLENAME = T.TABLE_NAME AND (FCREATEDATE <= now() - interval'1D' OR FPROCESSTYPE = 1)); ";
            }
            else
            {
                // Any other database type uses the Oracle dictionary, counting views as well as
                // tables.
                sql = @"/*dialect*/
WITH T AS
 (SELECT TABLE_NAME TABLE_NAME
    FROM USER_TABLES
  UNION
  SELECT VIEW_NAME TABLE_NAME FROM USER_VIEWS)
SELECT COUNT (TABLE_NAME) COUNT_DEL
  FROM T
 WHERE EXISTS (SELECT 1
                 FROM T_BAS_TEMPORARYTABLENAME
                WHERE (FTABLENAME = T.TABLE_NAME AND
                      (FCREATEDATE <= sysdate - 1 OR FPROCESSTYPE = 1))) ";
            }
            int count = 0;
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql))
            {
                // The aggregate returns one row. If none is read, the count stays 0.
                while (reader.Read())
                {
                    count = Convert.ToInt32(reader["COUNT_DEL"]);
                }
            }
            return count;
        }

        /// <summary>
        /// Views are chosen by name pattern and age alone, without checking the registry. On SQL
        /// Server that means 'V' plus a non-underscore character or 'TMP', exactly 30 characters
        /// and at least a day old.
        /// </summary>
        private static List<string> GetNeedDeleteViewSql(Context ctx)
        {
            string sql = string.Empty;
            if (ctx.DatabaseType == DatabaseType.SqlServer)
            {
                sql = @"/*dialect*/SELECT TOP 100 NAME AS FVIEWNAME
                        FROM sys.objects  with(nolock)
                        WHERE (NAME LIKE 'V[^_]%' OR NAME LIKE 'TMP%')
                            AND TYPE='V'
	                        AND   CREATE_DATE<=GETDATE()-1
	                        AND LEN(NAME) = 30";
            }
            else
            {
                // The regular expressions are anchored only at the start, so any name beginning
                // with V or TMP followed by 24 alphanumerics matches, whatever its length.
                sql = @"/*dialect*/
                        SELECT OBJECT_NAME AS FVIEWNAME 
                        FROM USER_OBJECTS 
                        WHERE  ROWNUM<=100 
                        AND object_type='VIEW'
                        AND (regexp_like(object_name,'^V[[:alnum:]]{24}') or regexp_like(object_name,'^TMP[[:alnum:]]{24}'))
                        AND CREATED<=(SYSDATE-1)";
            }
            List<string> lDropsql = new List<string>();
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql))
            {
                while (reader.Read())
                {
                    lDropsql.Add(" DROP VIEW " + reader["FVIEWNAME"].ToString());
                }
                reader.Close();
            }

            return lDropsql;
        }

        /// <summary>
        /// 清除冲突信息，该情况只能是数据库异常导致的数据不一致的情况下出现
        /// </summary>
        /// <param name="ctx"></param>
        private static void ClearConflictInfo(Context ctx)
        {
            // Deletes registry rows that are flagged, or unflagged and a day old, whose names no
            // longer appear among user tables. On SQL Server this is sys.objects type 'U';
            // elsewhere it is tabs.
            string sql = string.Empty;
            if (ctx.DatabaseType == DatabaseType.SqlServer)
            {
                sql = @"/*dialect*/DELETE T
                        FROM    T_BAS_TEMPORARYTABLENAME T
                        WHERE   EXISTS
                                (
										SELECT 1 FROM (
                                        SELECT ftablename FROM T_BAS_TEMPORARYTABLENAME  WHERE FPROCESSTYPE=1
											OR (FCREATEDATE <= getdate()-1 and  FPROCESSTYPE=0)
                                        EXCEPT
                                        SELECT name AS ftablename FROM sys.objects with(nolock) WHERE TYPE='U'										
										) V
										where T.FTABLENAME=V.FTABLENAME
                                )
                                ";
            }
            else
            {
                sql = @"/*dialect*/DELETE
                        FROM    T_BAS_TEMPORARYTABLENAME T
                        WHERE   EXISTS
                                (
                                        SELECT  1
                                        FROM
                                                (
                                                        SELECT  ftablename AS ftablename
                                                        FROM    T_BAS_TEMPORARYTABLENAME
                                                        WHERE   FPROCESSTYPE=1
                                                                OR
                                                                (
                                                                        FCREATEDATE    <= sysdate-1
                                                                        AND FPROCESSTYPE=0
                                                                )
                                                        minus
                                                        SELECT table_name AS ftablename FROM tabs
                                                )
                                                a
                                        WHERE   a.ftablename=T.FTABLENAME
                                )
                          ";
            }
            try
            {
                // A failure here is logged and swallowed, so the drop phase still runs against the
                // uncleaned registry.
                DBUtils.Execute(ctx, sql);
            }
            catch (Exception ex)
            {
                Logger.Error("TemporaryTableUtil", "ClearConflictInfo", ex);
            }
        }

        #endregion

        /// <summary>
        /// 删除所有临时表
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        public static bool DropAllTemporaryTable(Context ctx)
        {
            //根据日期删除临时表
            return DropTemporaryTableWithDate(ctx);
        }

        /// <summary>
        /// 删除临时表
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        public static void DropTable(Context ctx, HashSet<string> tableName)
        {
            // Drops the named tables only when they exist, choosing the statement form by database
            // type. Registry rows are left for ClearConflictInfo.
            if (tableName == null)
            {
                return;
            }
            int count = tableName.Count;
            if (count == 0)
            {
                return;
            }
            string sql = "";
            List<string> dropsql = new List<string>(count);
            foreach (var item in tableName)
            {
                // Names are formatted into SQL text, so only names passing IsSafeTableName are
                // kept.
                if (!string.IsNullOrWhiteSpace(item) && IsSafeTableName(item))
                {
                    if (ctx.DatabaseType == DatabaseType.SqlServer)
                    {
                        // The existence check on a user table keeps a missing name from failing
                        // the batch.
                        sql = @"/*dialect*/if exists(select 1 from sys.objects where name='{0}' and  type='U')
                        begin
                            Truncate table {0}
                            Drop table {0} 
                        end;";
                    }
                    else
                    {
                        // Every database other than SQL Server gets this PL/SQL block. It
                        // upper-cases the name for the lookup, then truncates and drops with purge
                        // through EXECUTE IMMEDIATE.
                        sql = @"/*dialect*/DECLARE CNT PLS_INTEGER;
                        begin
                            select COUNT(*) FCOUNT into CNT 
                                from (SELECT 1 FROM user_tables where table_name=upper('{0}') and rownum<=1);
                            if CNT > 0 then
                                EXECUTE IMMEDIATE 'truncate table {0}';
                                EXECUTE IMMEDIATE 'drop table {0} purge';
                            end if;
                        end; ";
                    }
                    dropsql.Add(string.Format(sql, item));
                }
            }
            DBUtils.ExecuteBatch(ctx, dropsql, 500);
        }

    }
    #endregion
}
