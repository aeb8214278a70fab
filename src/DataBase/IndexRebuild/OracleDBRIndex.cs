/*
 * Rebuilds Oracle indexes of the current schema by sending anonymous PL/SQL blocks, each running
 * ALTER INDEX ... REBUILD through EXECUTE IMMEDIATE. Do takes every non-temporary, non-LOB index
 * from user_indexes, and Reindex takes only those of given tables. Both feed the list through
 * ContructBatchSQL in a do-while loop, one block per batch, with the ref index carrying the
 * position between calls. QuickDo instead sends one block that loops over the indexes itself.
 * Batch limits rest on the inherited _Scale field, which each batch raises, so its value carries
 * over between runs on the same instance.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm.DataEntity;
namespace Kingdee.BOS.App.Core.DataBase.IndexRebuild
{
    public class OracleDBRIndex : AbstractDBRindex, IDBRIndex
    {

        public void Do(Context ctx)
        {
            DateTime dtBegin = DateTime.Now;
            DynamicObjectCollection dyTables = GetIndexNameCollection(ctx);
            if (dyTables != null && dyTables.Count > 0)
            {
                int i = 0;
                // Each pass sends one batch, and the loop ends once the batch end reaches the last
                // index; a single index gives one pass, since 0 < 0 is false.
                do
                {
                    IDBService dbService = ServiceFactory.GetDBService(ctx);
                    dbService.Execute(ctx, ContructBatchSQL(dyTables, ref i));
                }
                while (i < dyTables.Count - 1);

            }
            TimeSpan tmSpan = DateTime.Now - dtBegin;
            Kingdee.BOS.Log.Logger.Info("Schedule", WriteLog(ctx, tmSpan));
        }



        /// <summary>
        ///     获取RebuildIndex中的 Oracle的索引名(不重建临时表)
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        private DynamicObjectCollection GetIndexNameCollection(Context ctx)
        {
            string sql = @"/*dialect*/
select t.index_name IndexName, t.temporary, t.index_type
  from user_indexes t
 where temporary = 'N'
   and index_type != 'LOB'
";
            IDBService dbService = ServiceFactory.GetDBService(ctx);
            return dbService.ExecuteDynamicObject(ctx, sql);
        }

        private string ConstructSingleTableSQL(string strIndexName)
        {
            // DDL cannot be written directly inside PL/SQL, so the statement goes into sqlt and
            // runs through EXECUTE IMMEDIATE; sqlt is declared varchar(200) by the enclosing
            // block.
            return string.Format(@"
sqlt := 'alter index {0}  rebuild ';
    execute immediate sqlt; ",
                strIndexName);
        }

        /// <summary>
        ///    构造批次SQL
        /// </summary>
        /// <param name="dyTable"></param>
        /// <param name="BeginNum"></param>
        /// <returns></returns>
        private string ContructBatchSQL(DynamicObjectCollection dyTable, ref int BeginNum)
        {
            // _Scale becomes the last position this batch may reach: a first call with BeginNum 0
            // and _Scale 100 stops at index 100. The loop leaves BeginNum at the last index
            // appended, where the next call starts.
            _Scale += BeginNum;
            StringBuilder stb = new StringBuilder();
            
            stb.Append(@"/*dialect*/
begin
  declare
    sqlt varchar(200);
  begin");

            for (int i = BeginNum; i < dyTable.Count; i++)
            {
                stb.Append(ConstructSingleTableSQL(dyTable[i]["IndexName"].ToString()));
                BeginNum = i;

                if (i == _Scale)
                {
                    break;
                }
            }
            stb.Append(@"
  end;
end;");
            return stb.ToString();
        }

        /// <summary>
        ///  write log 
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="tmSpan"></param>
        /// <returns></returns>
        protected string WriteLog(Context ctx, TimeSpan tmSpan)
        {
            // Elapsed time is reported in fractional minutes from TimeSpan.TotalMinutes.
            return string.Format("Oracle Rebuild Index. Data Center:{0}. Cost Minutes:{1}", ctx.DataCenterName, tmSpan.TotalMinutes.ToString());
        }

        /// <summary>
        /// quick rebuild operation
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="LogHelper"></param>
        public void QuickDo(Context ctx, ILog LogHelper)
        {
            // Each rebuild sits in its own exception block, so a failing index writes sqlerrm to
            // dbms_output and the loop goes on; the full text is also printed to the console.
            string sqlAll =
@"/*dialect*/
declare
  sqlt varchar(200);
begin
  for idx in (select index_name, tablespace_name, status
                from user_indexes t
               where temporary = 'N'
                 and index_type != 'LOB') loop
    begin
      sqlt := 'alter index ' || idx.index_name || ' rebuild ';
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
            Console.WriteLine(sqlAll);
            IDBService dbService = ServiceFactory.GetDBService(ctx);
            dbService.Execute(ctx, sqlAll);
            TimeSpan tmSpan = DateTime.Now - dtBegin;
            LogHelper.Info(WriteLog(ctx, tmSpan));
        }




        /// <summary>
        /// 重建指定表的索引
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="tableNames"></param>
        public void Reindex(Context ctx, List<string> tableNames)
        {
            DynamicObjectCollection beforedyTables = GetIndexNames(ctx, tableNames);
            // Nothing is sent when the list is null or empty or the tables have no qualifying
            // index.
            if (beforedyTables == null || beforedyTables.Count == 0)
            {
                return;
            }
            int n = 0;
            do
            {
                IDBService dbService = ServiceFactory.GetDBService(ctx);
                dbService.Execute(ctx, ContructBatchSQL(beforedyTables, ref n));
            }
            while (n < beforedyTables.Count - 1);
            var tablenanmesStr = string.Join(",", tableNames);
            Logger.Info("重建表索引", $"表名集合：{tablenanmesStr}");
        }

        /// <summary>
        /// 获取多个表的所有索引名
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="tableNames">表名集合</param>
        /// <returns></returns>
        private DynamicObjectCollection GetIndexNames(Context ctx, List<string> tableNames)
        {
            if (tableNames == null || tableNames.Count == 0)
            {
                return null;
            }

            // Names are upper-cased to match Oracle's stored names and quotes are doubled before
            // joining; replacing each comma then splits them into literals, so ["t_a","t_b"]
            // becomes 'T_A','T_B'.
            string tableNameRext =
                $"'{string.Join(",", tableNames).ToUpperInvariant().Replace("'", "''").Replace(",", "','")}'";

            string sqlBefore = $@"/*dialect*/
select t.index_name IndexName, t.temporary, t.index_type
  from user_indexes t   
 where temporary = 'N'
       and Table_Name in ({tableNameRext})
   and index_type != 'LOB'
";
            IDBService dbService = ServiceFactory.GetDBService(ctx);
            return dbService.ExecuteDynamicObject(ctx, sqlBefore);
        }
    }
}
