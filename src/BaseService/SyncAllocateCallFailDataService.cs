/*
 * Finds allocation logs still in run status 'I' whose last sync is over 60 minutes old and
 * resubmits each one to a sync handler. Run is the scheduler entry and calls the SQL-building
 * SyncFailDatas. Its overload reads the rows into one anonymous record per log, grouping that
 * log's detail object ids. SyncFailData then routes each record by its execute type to
 * SyncAllocateInfo or SyncAllocateStatus.
 */
using Kingdee.BOS;
using Kingdee.BOS.App;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Log;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Kingdee.BOS.App.Core.BaseService
{
    public class SyncAllocateCallFailDataService : IScheduleService
    {
        /// <summary>
        /// 调拨同步失败数据Service入口
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="schedule"></param>
        public void Run(Context ctx, Schedule schedule)
        {
            Logger.Info("Multi-Org", "run function had running");
            SyncFailDatas(ctx);
        }

        /// <summary>
        /// 同步超过 60min 仍然没有同步成功的数据
        /// </summary>
        /// <param name="ctx"></param>
        private void SyncFailDatas(Context ctx)
        {
            // datediff(n, ...) counts minutes. The left join keeps only details in status 'I', so
            // a log without such details still returns a row with null detail columns, which the
            // read loop skips.
            string selectSql = @"select T0.FID, FDETAILOBJECTID, FOBJECTTYPEID, FEXCUTETYPE, FSYNCTIME, FSYNCCOUNT, FUSEDTIME  from T_ORG_AUTOALLOCLOGINFO T0 left join T_ORG_AUTOALLOCLOGDETAIL T1 on T0.FID = T1.FID and T1.FDETAILSTATUS = 'I' where T0.FRUNSTATUS = 'I' and datediff(n, FSYNCTIME, GETDATE()) > 60";
            SyncFailDatas(ctx, selectSql);
        }

        private bool SyncFailDatas(Context ctx, string sql)
        {
            //字典存放日志ID  相对应于明细日志
            Dictionary<long, List<string>> logToDetailDic = new Dictionary<long, List<string>>();
            List<dynamic> syncFailDatas = new List<dynamic>();
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql))
            {
                while (reader.Read())
                {
                    long fID = Convert.ToInt64(reader["FID"]);
                    // A row is used only when both the detail object id and the object type are
                    // present.
                    if (reader["FDETAILOBJECTID"] != null && reader["FDETAILOBJECTID"] != DBNull.Value && reader["FOBJECTTYPEID"] != null && reader["FOBJECTTYPEID"] != DBNull.Value)
                    {
                        string detailId = reader["FDETAILOBJECTID"].ToString();
                        List<string> detailIds;
                        //理论上一个日志对应一个明细，可能存在一个日志对应多个明细
                        if (logToDetailDic.TryGetValue(fID, out detailIds))
                        {
                            detailIds.Add(detailId);
                        }
                        else
                        {
                            detailIds = new List<string>();
                            // The same list instance is stored here and in the record, so later
                            // rows for this log extend the record's DetailIds. Only the first
                            // row's form id, type, times and count are kept.
                            logToDetailDic.Add(fID, detailIds);
                            detailIds.Add(detailId);
                            string formId = reader["FOBJECTTYPEID"].ToString();
                            string excuteType = reader["FEXCUTETYPE"].ToString();
                            // A null sync time falls back to the current time.
                            DateTime syncTime = reader["FSYNCTIME"] == DBNull.Value ? DateTime.Now : Convert.ToDateTime(reader["FSYNCTIME"]);
                            // Declared nullable but never null here: a missing used time becomes
                            // DateTime.MinValue.
                            DateTime? usedTime = reader["FUSEDTIME"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(reader["FUSEDTIME"]);
                            int syncCount = Convert.ToInt32(reader["FSYNCCOUNT"]);
                            syncFailDatas.Add(new
                            {
                                Id = fID,
                                DetailIds = detailIds,
                                FormId = formId,
                                ExcuteType = excuteType,
                                SyncTime = syncTime,
                                SyncCount = syncCount,
                                usedTime = usedTime
                            });
                        }
                    }
                }
            }

            //执行
            Logger.Info("同步数据数量", syncFailDatas.Count.ToString());
            if (syncFailDatas.Count == 0)
            {
                // The caller ignores this result.
                return false;
            }
            foreach (var syncObj in syncFailDatas)
            {
                // Records are handled one at a time in reader order.
                SyncFailData(ctx, syncObj);
            }
            return true;
        }
        /// <summary>
        /// 同步数据
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="syncObj"></param>
        private void SyncFailData(Context ctx, dynamic syncObj)
        {
            // The record is dynamic, so members are bound at runtime. An "as" cast gives null if
            // the stored value is another type.
            List<string> detailIds = syncObj.DetailIds as List<string>;
            string formId = syncObj.FormId as string;
            string excuteType = syncObj.ExcuteType as string;
            // Type "2" forces confirmation. Types "3" and "4" share one handler, which is passed
            // excuteType to tell cancel from re-execute. Any other type is skipped silently.
            switch (excuteType)
            {
                //调拨同步失败强制执行确认
                case "2":
                    SyncAllocateInfo syncByForce = new SyncAllocateInfo();
                    // The detail ids are passed as an object array, along with the log id and its
                    // sync time, count and used time.
                    syncByForce.UpdateAllocateTable(detailIds.ToArray<object>(), formId, ctx, syncObj.SyncTime, syncObj.SyncCount, syncObj.Id, syncObj.usedTime);
                    break;
                //调拨同步失败取消确认
                case "3":
                //调拨同步失败重新执行确认
                case "4":
                    SyncAllocateStatus syncByRecommit = new SyncAllocateStatus();
                    syncByRecommit.UpdateAllocateTable(detailIds.ToArray<object>(), formId, ctx, excuteType, syncObj.SyncTime, syncObj.SyncCount, syncObj.Id, syncObj.usedTime);
                    break;
                default:
                    break;
            }
        }
    }
}
