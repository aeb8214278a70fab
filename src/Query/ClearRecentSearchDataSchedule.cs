/*
 * A scheduled job that trims the recent-selection records in T_BOS_RECENTSELECTBASEDATA so that
 * each form and user pair keeps at most its 30 highest FPKID rows. It reads the whole table into
 * memory first, then picks the ids to remove, then issues a single DELETE. The shape of that
 * DELETE depends on how many ids it must remove.
 */
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;
using Kingdee.BOS;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Kingdee.BOS.App.Core.Query
{
    public class ClearRecentSearchDataSchedule : IScheduleService
    {
        public void Run(Context ctx, Schedule schedule)
        {
            ServiceHelper.GetService<ITimeService>().GetSystemDateTime(ctx);
            List<Tuple<long, string, long>> queueSelect = new List<Tuple<long, string, long>>();
            string sql = "SELECT FPKID,FBASEFORMID,FUSERID FROM T_BOS_RECENTSELECTBASEDATA";
            using (IDataReader read = DBUtils.ExecuteReader(ctx, sql))
            {
                while (read.Read())
                {
                    queueSelect.Add(new Tuple<long, string, long>(Convert.ToInt64(read[0].ToString())
                        , read[1].ToString(), Convert.ToInt64(read[2].ToString())));
                }
            }
            ////处理单据被选择过的数据
            List<long> selectIds = new List<long>();
            // The group key joins form id and user id, so the limit applies to each pair on its
            // own; pairs with 30 rows or fewer are never touched.
            var group = queueSelect.GroupBy(a => $"{a.Item2}_{a.Item3}")
                .Where(a => a.Count() > 30);
            foreach (var action in group)
            {
                // Rows are sorted by ascending FPKID and the lowest ones past the limit are taken.
                // For example, a group of 35 rows gives up its 5 smallest FPKIDs and keeps the 30
                // largest.
                selectIds.AddRange(action.OrderBy(a => a.Item1)
                    .Take(action.Count() - 30).Select(a => a.Item1));
            }

            // When no group is over the limit there is nothing to delete, and the method returns
            // before building any SQL.
            if (selectIds.Count == 0)
            {
                return;
            }
            string deleteSql = "DELETE T_BOS_RECENTSELECTBASEDATA WHERE ";
            List<SqlParam> pars = new List<SqlParam>();
            selectIds = selectIds.Distinct().ToList();
            // One id is bound as a single Int64 parameter. From 2 to 50 ids, the values are
            // written straight into an IN list. Above 50, the ids are passed as one BigIntArray
            // parameter.
            if (selectIds.Count == 1)
            {
                deleteSql += " FPKID=@FPKID";
                pars.Add(new SqlParam("@FPKID", KDDbType.Int64, selectIds[0]));
            }
            else if (selectIds.Count <= 50)
            {
                deleteSql += string.Format(" FPKID IN ({0})", string.Join<long>(",", selectIds.ToArray()));
            }
            else
            {
                string sqlStr = StringUtils.GetSqlWithCardinality(selectIds.Count, "@FPKIDs", 1, false);
                pars.Add(new SqlParam("@FPKIDs", KDDbType.BigIntArray, selectIds.ToArray()));
                // Above 50 ids, the array parameter is exposed as a row source by
                // GetSqlWithCardinality, and the EXISTS clause matches its b.FID column against
                // FPKID.
                deleteSql += string.Format(" EXISTS ({0} WHERE b.FID={1})", sqlStr, "FPKID");
            }
            DBUtils.Execute(ctx, deleteSql, pars);
        }
    }
}
