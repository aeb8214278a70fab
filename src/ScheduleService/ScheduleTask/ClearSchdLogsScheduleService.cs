using Kingdee.BOS.App.Core.RealTimeWarn.Cache;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Util;
using Kingdee.BOS.VerificationHelper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Kingdee.BOS.App.Core.ScheduleService.ScheduleTask
{
    /// <summary>
    /// 定时任务调度日志清理
    /// </summary>
    public class ClearSchdLogsScheduleService : IScheduleService
    {
        /// <summary>
        /// 执行定时任务内容
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="schedule">任务模型</param>
        public void Run(Context ctx, Schedule schedule)
        {
            List<Tuple<string, string, string,string>> infos = new List<Tuple<string, string, string, string>>();

            // Every log row is loaded into memory, so memory use grows with the size of the table.
            string sql = "SELECT FInfoLogID,FScheduleTypeId,FInfoStatus,FLogCreateDate FROM T_BAS_SCHEDULEINFOLOG";

            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql))
            {
                while (reader.Read())
                {
                    // Each column is read as text, the date in its sortable form whatever the culture, so a NULL date
                    // becomes an empty string and sorts as oldest.
                    infos.Add(new Tuple<string, string, string, string>(reader[0].ToString(), reader[1].ToString(), reader[2].ToString(), reader[3] is DateTime ? ((DateTime)reader[3]).ToString("s") : reader[3].ToString()));
                }
            }

            //待删除的日志
            List<string> logList = new List<string>();
            //先按任务类型和状态分组
            var gArr = infos.GroupBy(a => a.Item2 + "_" +a.Item3).Where(a => a.Count() > 10);
            foreach (var g in gArr)
            {
                // The creation date is compared in its sortable text form. For a group of 13 the oldest 3 IDs are taken
                // and the newest 10 kept.
                logList.AddRange(g.OrderBy(a => a.Item4).Take(g.Count() - 10).Select(a => a.Item1));
            }
            if (logList.Count == 0)
            {
                return;
            }
            string setStr = "DELETE T_BAS_SCHEDULEINFOLOG WHERE ";
            List<SqlParam> paraList = new List<SqlParam>();
            // Duplicate IDs are removed here so the single, short-list and table-parameter
            // branches below all see each ID once.
            logList = logList.Distinct().ToList();
            if (logList.Count == 1)
            {
                setStr += " FInfoLogID=@FInfoLogID";
                paraList.Add(new SqlParam("@FInfoLogID", KDDbType.String, logList[0]));
            }
            else if (logList.Count <= 50)
            {
                // Lists of up to 50 IDs are inlined as literals with single quotes doubled,
                // avoiding a table-valued parameter for small batches.
                setStr += string.Format(" FInfoLogID IN ('{0}')", string.Join("','", logList.Select(id => id.Replace("'", "''"))));
            }
            else
            {

                // Over 50 IDs, they are passed as one table-valued parameter and matched through
                // EXISTS against column FID of alias b.
                string cardinalitySql = StringUtils.GetSqlWithCardinality(logList.Count, "@FInfoLogIDs", 2, false);
                paraList.Add(new SqlParam("@FInfoLogIDs", KDDbType.udt_varchartable, logList.ToArray()));
                setStr += string.Format(" EXISTS ({0} WHERE b.FID={1})", cardinalitySql, "FInfoLogID");
            }
            DBUtils.Execute(ctx, setStr, paraList);
        }
    }
}
