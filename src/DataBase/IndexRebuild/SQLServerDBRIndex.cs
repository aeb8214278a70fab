/*
 * Rebuilds the indexes of SQL Server tables with DBCC DBREINDEX. Do reads the names in sys.tables
 * that do not match tm%, and ContructBatchSQL emits batches bounded by the inherited _Scale field,
 * which each call raises by the current start index. QuickDo builds one dynamic statement for all
 * tables on the server. Reindex takes an explicit list and sends it in chunks of _Scale names. Do
 * logs to the Schedule log, QuickDo to the caller's logger, and Reindex logs the joined name list.
 */
using Kingdee.BOS;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm.DataEntity;
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.App.Core.DataBase.IndexRebuild
{
    /// <summary>
    /// SQLServer创建统计信息
    /// </summary>
    public class SQLServerDBRIndex : AbstractDBRindex, IDBRIndex
    {
        public void Do(Context ctx)
        {
            DateTime dtBegin = DateTime.Now;
            DynamicObjectCollection dyTable = GetIndexNameCollection(ctx);
            if (dyTable != null && dyTable.Count > 0)
            {
                int BeginNum = 0;
                // The loop repeats until the start index reaches Count - 1; a null or empty table
                // list runs no batch but is still timed and logged.
                do
                {
                    //构造批量执行的SQL
                    string strSQL = ContructBatchSQL(dyTable, ref BeginNum);
                    IDBService dbservice = ServiceFactory.GetDBService(ctx);
                    dbservice.Execute(ctx, strSQL);
                }
                while (BeginNum < dyTable.Count - 1);
            }
            TimeSpan tmSpan = DateTime.Now - dtBegin;
            Logger.Info("Schedule", WriteLog(ctx, tmSpan));
        }

        //取库中所有的索引形成Collection
        private DynamicObjectCollection GetIndexNameCollection(Context ctx)
        {
            // Whether 'tm%' also excludes uppercase names depends on the database collation.
            string strSQL = @"/*dialect*/
SELECT tb.name TableName
FROM
  sys.tables tb
WHERE
  tb.name NOT LIKE 'tm%'
";
            IDBService dbservice = ServiceFactory.GetDBService(ctx);
            return dbservice.ExecuteDynamicObject(ctx, strSQL);
        }

        //构造单个表统计信息的SQL脚本
        private string ConstructSingleTableSQL(string strTableName)
        {
            // Doubling single quotes keeps a table name inside its literal; a null name becomes
            // empty.
            return string.Format(@"
 dbcc dbreindex('{0}'); ", (strTableName ?? string.Empty).Replace("'", "''"));
        }

        //构造批量的SQL语句
        private string ContructBatchSQL(DynamicObjectCollection dyTable, ref int BeginNum)
        {

            // The shared state follows the same rule as the Oracle job: _Scale persists on the
            // instance and becomes the last row index of this batch, and the next batch restarts
            // at the row where this one stopped.
            _Scale += BeginNum;
            System.Text.StringBuilder strSQL = new System.Text.StringBuilder();
            strSQL.Append(@"/*dialect*/
begin ");
            for (int i = BeginNum; i < dyTable.Count; i++)
            {
                strSQL.Append(ConstructSingleTableSQL(dyTable[i]["TableName"].ToString()));
                BeginNum = i;
                if (i == _Scale)
                    break;
            }
            strSQL.Append(@"
end;");
            return strSQL.ToString();
        }

        //写日志能力
        protected string WriteLog(Context ctx, TimeSpan tmSpan)
        {
            return string.Format("SQL Server Gather Table Stats And Rebuild Index. Data Center:{0}. Cost Minutes:{1}", ctx.DataCenterName, tmSpan.TotalMinutes.ToString());
        }
        public void QuickDo(Context ctx, ILog LogHelper)
        {
            // SELECT @sql = @sql + ... appends one dbcc call per matching row into a single
            // string, which EXEC then runs as one dynamic batch.
            string strSQL = @"/*dialect*/
begin
declare @sql varchar(max)
SET @sql = ''
SELECT @sql = @sql + 'dbcc dbreindex(' + name + ') '
FROM
  sys.tables
WHERE
  name NOT LIKE 'tm%'
EXEC (@sql)
end;
";
            DateTime dtBegin = DateTime.Now;
            Console.WriteLine(strSQL);
            IDBService dbservice = ServiceFactory.GetDBService(ctx);
            dbservice.Execute(ctx, strSQL);
            TimeSpan tmSpan = DateTime.Now - dtBegin;
            LogHelper.Info(WriteLog(ctx, tmSpan));
        }

        /// <summary>
        /// 重建表索引
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="tableNames">待重建索引的表名</param>
        public void Reindex(Context ctx, List<string> tableNames)
        {
            // A null or empty list returns without touching the database or the log.
            if (tableNames == null || tableNames.Count == 0)
            {
                return;
            }
            int count = tableNames.Count;
            // The names are joined before the loop because full batches remove names from the
            // caller's list, which is shorter when the method returns.
            string all = string.Join(",", tableNames);    // 全部表名

            while (count > 0)
            {
                // 规模
                System.Text.StringBuilder builder = new System.Text.StringBuilder();
                // Example with _Scale at 10 and 25 names: two passes each take 10 names off the
                // front, and the last 5 go in one final batch, giving three round trips.
                if (count >= _Scale)
                {
                    for (int i = 0; i < _Scale; i++)
                    {
                        builder.Append(ConstructSingleTableSQL(tableNames[0]));
                        tableNames.RemoveAt(0);
                    }
                    count -= _Scale;
                }
                else
                {
                    // The remaining names are read but not removed, so the final partial batch
                    // stays in the caller's list.
                    foreach (var item in tableNames)
                    {
                        builder.Append(ConstructSingleTableSQL(item));
                    }
                    count = 0;
                }
                IDBService dBService = ServiceFactory.GetDBService(ctx);
                // Each batch is wrapped in begin…end and executed as one statement.
                string sql = $@"/*dialect*/
                       begin {builder.ToString()}
                       end ";
                dBService.Execute(ctx, sql);
            }

            Logger.Info("重建表索引", $"表名集合：{all}");
        }

    }
}
