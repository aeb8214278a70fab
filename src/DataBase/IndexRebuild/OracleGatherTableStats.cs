/*
 * Gathers Oracle optimizer statistics for the tables of the connected schema whose names do not
 * start with TM. Do lists the tables and then calls ContructBatchSQL repeatedly. Each call appends
 * one gather_table_stats call per table to an anonymous PL/SQL block, moves the ref start index
 * forward and raises the inherited _Scale field; Do executes each block and finally logs the
 * elapsed minutes. QuickDo instead sends a single PL/SQL loop that gathers every table on the
 * server, catches each table's error, and logs through the caller's logger.
 */
using System;
using Kingdee.BOS;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.App.Core.DataBase.IndexRebuild
{
    /// <summary>
    /// Oracle实现统计信息
    /// </summary>
    public class OracleGatherTableStats : AbstractDBRindex
    {
        public void Do(Context ctx)
        {
            DateTime dtBegin = DateTime.Now;
            //得到表名集合的DynamicObjectCollection
            DynamicObjectCollection dyTable = GetTableNameCollection(ctx);
            // A null or empty table list skips straight to timing and logging, so a log line is
            // written even when nothing ran.
            if (dyTable != null && dyTable.Count > 0)
            {
                int BeginNum = 0;
                string strSQL = string.Empty;
                // The loop ends once the start index reaches the last row (Count - 1), so a
                // single-table schema runs exactly one block.
                do
                {
                    //构造批量执行的SQL
                    strSQL = ContructBatchSQL(dyTable, ref BeginNum);
                    IDBService dbservice = ServiceFactory.GetDBService(ctx);
                    dbservice.Execute(ctx, strSQL);
                }
                while (BeginNum < dyTable.Count - 1);
            }
            TimeSpan tmSpan = DateTime.Now - dtBegin;
            Logger.Info("Schedule", WriteLog(ctx, tmSpan));
        }

        //取库中所有的表名形成Collection
        private DynamicObjectCollection GetTableNameCollection(Context ctx)
        {
            // Each table is paired with the current user as owner; Oracle LIKE is case-sensitive,
            // so only names starting with uppercase TM are excluded.
            string strSQL = @"/*dialect*/
select distinct tb.usr Owner , table_name TableName 
  from user_tables, (select user usr from dual) tb
 where table_name not like 'TM%'
";
            IDBService dbservice = ServiceFactory.GetDBService(ctx);
            return dbservice.ExecuteDynamicObject(ctx, strSQL);
        }
        //构造单个表统计信息的SQL脚本
        private string ConstructSingleTableSQL(string strOwner, string strTableName)
        {
            // Single quotes are doubled and null becomes empty so each value stays one string
            // literal; the trailing semicolon lets several calls share one begin…end block.
            return string.Format(@"
 dbms_stats.gather_table_stats(ownname          => '{0}',
                                tabname          => '{1}',
                                method_opt       => 'for all columns size repeat',
                                estimate_percent => 100,
                                degree           => DBMS_STATS.AUTO_DEGREE,
                                granularity      => 'all',
                                no_invalidate => false,
                                cascade => true
                                ); 
", (strOwner ?? string.Empty).Replace("'", "''"), (strTableName ?? string.Empty).Replace("'", "''"));
        }

        //构造批量的SQL语句
        private string ContructBatchSQL(DynamicObjectCollection dyTable, ref int BeginNum)
        {
            // _Scale is an instance field that keeps growing across calls and across Do runs on
            // the same object, and it marks the last row index a batch may include. Example with
            // _Scale at 10: the first call covers rows 0–10 and leaves BeginNum at 10; the next
            // raises _Scale to 20 and starts at row 10.
            _Scale = _Scale + BeginNum;
            System.Text.StringBuilder strSQL = new System.Text.StringBuilder();
            strSQL.Append(@"/*dialect*/
");
            strSQL.Append(" begin ");
            for (int i = BeginNum; i < dyTable.Count; i++)
            {
                strSQL.Append(ConstructSingleTableSQL(dyTable[i]["Owner"].ToString(), dyTable[i]["TableName"].ToString()));
                // BeginNum ends as the index of the last row appended, which Do compares with
                // Count - 1 to decide whether another batch is needed.
                BeginNum = i;
                if (i == _Scale)
                    break;
            }
            strSQL.Append(" end; ");

            return strSQL.ToString();
        }
        //写日志能力
        protected string WriteLog(Context ctx, TimeSpan tmSpan)
        {
            return string.Format("Oracle Gather Table Stats. Data Center:{0}. Cost Minutes:{1}", ctx.DataCenterName, tmSpan.TotalMinutes.ToString());
        }
        /// <summary>
        /// Runs everything in one round trip; a table whose gather fails only prints sqlerrm
        /// through dbms_output, and the loop moves on to the next table.
        /// </summary>
        public void QuickDo(Context ctx, ILog LogHelper)
        {
            string strSQL = @"/*dialect*/
declare
  sqlt  varchar(500);
  owner varchar(100);
begin
  select user into owner from dual;
  for tb in (select owner, table_name
               from user_tables
              where table_name not like 'tm%') loop
    begin
      sqlt := 'begin  dbms_stats.gather_table_stats(''' || owner || ''',''' ||
              tb.table_name ||
              ''', estimate_percent => 100,method_opt => ''for all columns size repeat'',degree => DBMS_STATS.AUTO_DEGREE,granularity => ''all''); end;';
      --dbms_output.put_line(sqlt);
      execute immediate sqlt;
    exception
      when others then
        dbms_output.put_line(sqlerrm);
    end;
  end loop;
end;
";
            DateTime dtBegin = DateTime.Now;
            // The script is echoed to the console before it runs.
            Console.WriteLine(strSQL);
            IDBService dbservice = ServiceFactory.GetDBService(ctx);
            dbservice.Execute(ctx, strSQL);
            TimeSpan tmSpan = DateTime.Now - dtBegin;
            LogHelper.Info(WriteLog(ctx, tmSpan));
        }
    }
}
