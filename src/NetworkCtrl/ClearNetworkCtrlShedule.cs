/*
 * Scheduled job that force-releases stale network-control records of type 6 from
 * T_BAS_NETWORKCTRLRECORDS. It reads the records older than maxOnlineHour hours, groups them by
 * user, and asks the user manager which of those users are online. For offline users it clears all
 * such records, and for online users it clears only those older than hour hours. The release goes
 * through INetworkCtrlService in batches of 50 ids.
 */
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Contracts.ManagementCenter;
using Kingdee.BOS.Core;
using Kingdee.BOS.ProductModel;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Kingdee.BOS.App.Core.NetworkCtrl
{
    public class ClearNetworkCtrlShedule : IScheduleService
    {
        public void Run(Context ctx, Schedule schedule)
        {
            // The defaults, hour 24 and maxOnlineHour 6, apply when there are no parameters or
            // when parsing fails.
            int hour = 24;
            int maxOnlineHour = 6;
            try
            {
                if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(schedule.Parameters))
                {
                    // Parameters read as "hour,maxOnlineHour"; for example "48,12" gives 48 and
                    // 12, each raised to its configured minimum if lower. A missing second value
                    // or a non-number lands in the catch, which restores both defaults.
                    string[] parameters = schedule.Parameters.Split(',');
                    hour = int.Parse(parameters[0]);
                    maxOnlineHour = int.Parse(parameters[1]);
                    hour = hour < KDConfiguration.Current.NetCtrlClearOnLineHour ? KDConfiguration.Current.NetCtrlClearOnLineHour: hour;
                    maxOnlineHour = maxOnlineHour < KDConfiguration.Current.NetCtrlClearOffLineHour ? KDConfiguration.Current.NetCtrlClearOffLineHour : maxOnlineHour;
                }
            }
            catch
            {
                hour = 24;
                maxOnlineHour = 6;
            }
            DateTime dtNow = ServiceHelper.GetService<ITimeService>().GetSystemDateTime(ctx);
            DateTime dtBefore24h = dtNow.AddHours(-hour);
            DateTime dtBefore6h = dtNow.AddHours(-maxOnlineHour);
            // Only records older than dtBefore6h are read here; the stricter dtBefore24h cutoff is
            // applied later, to online users only.
            string sql = "SELECT FUSERID,FID,FTime FROM T_BAS_NETWORKCTRLRECORDS WHERE FTime < @FTime and FNetCtrlType = 6";
            var triggerMap = new Dictionary<long, List<Tuple<string, DateTime>>>();
            long userId = 0;
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql, new List<SqlParam>()
            {
                new SqlParam("@FTime", KDDbType.DateTime, dtBefore6h)
            }))
            {
                while (reader.Read())
                {
                    userId = Convert.ToInt64(reader[0].ToString());
                    if (!triggerMap.ContainsKey(userId))
                    {
                        triggerMap[userId] = new List<Tuple<string, DateTime>>();
                    }
                    triggerMap[userId].Add(
                        new Tuple<string, DateTime>(reader[1].ToString(), DateTime.Parse(reader[2].ToString()))
                        );
                }
            }
            var userMgr = ServiceHelper.GetService<IUserMangerService>();

            var realOnlineUsers = new HashSet<long>();
            List<long> userIdList = triggerMap.Keys.ToList();
            int PAGE_SIZE = 50;
            // Online status is queried 50 users at a time, so 120 users make calls of 50, 50 and
            // 20.
            for (int i = 0; i < userIdList.Count;)
            {
                int realSize = userIdList.Count - i > PAGE_SIZE ? PAGE_SIZE : userIdList.Count - i;
                var subList = userIdList.GetRange(i, realSize);
                i += realSize;
                var users = userMgr.GetOnlineUsersByIds(ctx, subList);
                if (users != null && users.Count != 0)
                {
                    realOnlineUsers.UnionWith(users.Keys);
                }
            }

            var needClearEntriesList = new List<string>();
            foreach (KeyValuePair<long, List<Tuple<string, DateTime>>> kv in triggerMap)
            {
                if (realOnlineUsers.Contains(kv.Key))
                {
                    // With the defaults, an online user's 10-hour-old record is kept and a
                    // 30-hour-old one is cleared, while an offline user loses both.
                    needClearEntriesList.AddRange(new List<string>(kv.Value.Where(a => { return a.Item2 < dtBefore24h; }).Select(a => { return a.Item1; })));
                }
                else
                {
                    needClearEntriesList.AddRange(new List<string>(kv.Value.Select(a => { return a.Item1; })));
                }
            }

            var svc = ServiceHelper.GetService<INetworkCtrlService>();
            int subPageBegin = 0;
            while (subPageBegin < needClearEntriesList.Count)
            {
                // The same paging of 50 applies here, so 130 ids become three force-commit calls.
                int realSize = needClearEntriesList.Count - subPageBegin > 50 ? 50 : needClearEntriesList.Count - subPageBegin;
                var subList = needClearEntriesList.GetRange(subPageBegin, realSize);
                subPageBegin += realSize;
                svc.BatchForceCommitNetCtrlByFID(ctx, subList);
            }
        }
    }
}
