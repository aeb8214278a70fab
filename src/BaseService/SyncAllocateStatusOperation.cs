/*
 * Runs as a scheduled job that works through a queue table of base-data records waiting for
 * delayed synchronised allocation. Run reads up to 10000 pending rows in FID order and groups the
 * record ids by form id. For each form it asks the organization service for allocation data and
 * logs the result through SyncAllocateInfo. It then marks the whole FID range it read as
 * processed. When the stored clean time is more than a day old, it saves the still-pending rows,
 * truncates the table, writes those rows back and stores a new clean time.
 */
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Util;
using Kingdee.BOS;
using Kingdee.BOS.Log;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Transactions;

namespace Kingdee.BOS.App.Core.BaseService
{
    /// <summary>
    /// 状态切换下发日志
    /// </summary>
    internal class StatusOperateInfo
    {
        /// <summary>
        /// 数据库中禁用状态值
        /// </summary>
        public string DBFobidStatus { get; set; }

        /// <summary>
        /// 数据库中审核操作key
        /// </summary>
        public string DBOperateKey { get; set; }
        /// <summary>
        /// 数据库中操作时间字段
        /// </summary>
        public string DBOperateDate { get; set; }

        /// <summary>
        /// 是否需要清除操作Key
        /// </summary>
        public bool IsClearOperationKey { get; set; }
        /// <summary>
        /// 更新的禁用状态值
        /// </summary>
        public string UpdateFobidStatusValue { get; set; }
        /// <summary>
        /// 数据库中主键名称
        /// </summary>
        public string DBPKName { get; set; }
        /// <summary>
        /// 数据库中主键类型
        /// </summary>
        public Type DBPKType { get; set; }
    }


    /// <summary>
    /// 延迟状态下发的执行计划
    /// </summary>
    public class SyncAllocateCallDelayService : IScheduleService
    {
        /// <summary>
        /// The steps run in a fixed order: sync first, then mark the batch, then clean. Cleaning
        /// keeps only rows that are still at status 0, so marking must come before it.
        /// </summary>
        public void Run(Context ctx, Schedule schedule)
        {
            try
            {
                Logger.Info("SyncAllocateDelay", "延迟同步基础资料的执行计划开始运行");

                // The reader fills these with the first and last FID of the batch. They stay 0
                // when nothing is pending, but then IdDict is empty and UpdateStatus is not
                // called.
                int minFId = 0;
                int maxFId = 0;
                Dictionary<string, HashSet<string>> IdDict = this.GetSyncAllocateDelayBaseData(ctx, ref minFId, ref maxFId);
                if (IdDict.Count > 0)
                {

                    foreach (KeyValuePair<string, HashSet<string>> v in IdDict)
                    {
                        // Each form has its own try block, so an exception for one form is logged
                        // and the remaining forms are still synced.
                        try
                        {
                            string formId = v.Key;
                            // The set has already merged duplicate ids, so two queue rows for the
                            // same record give one id here.
                            string[] idArray = v.Value.ToArray();
                            this.SyncAllocate(ctx, formId, idArray);
                        }
                        catch (Exception ex)
                        {
                            Logger.Error("BAS", "延迟同步基础资料的执行计划异常:" + v.Key + " ", ex);
                        }
                    }

                    // This sets status 1 on every FID from the first to the last row read, whether
                    // or not a form failed above. For example, reading rows 101 to 150 sets FID
                    // 101 through 150 to 1.
                    this.UpdateStatus(ctx, minFId, maxFId);
                }

                DateTime lastCleanTime = this.GetLastCleanTime(ctx);
                bool needClean = this.NeedCleanTable(lastCleanTime);
                if (needClean)
                {
                    // Pending rows are read before the truncate so they can be written back
                    // afterwards. Without this step they would be removed along with the processed
                    // rows.
                    DataTable notCompleteData = this.GetNotCompleteData(ctx);
                    this.Clean(ctx);

                    if (notCompleteData.Rows.Count > 0)
                    {
                        this.InsertNotCompleteData(ctx, notCompleteData);
                    }

                    this.SetLastCleanTime(ctx);
                }
            }
            catch (Exception ex)
            {
                // Any error outside the per-form loop ends the run here and is logged. It is not
                // rethrown to the scheduler.
                Logger.Error("BAS", "延迟同步基础资料的执行计划异常", ex);
            }
        }

        /// <summary>
        /// 获取要延迟同步的数据集合
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="minFId"></param>
        /// <param name="maxFId"></param>
        /// <returns></returns>
        private Dictionary<string, HashSet<string>> GetSyncAllocateDelayBaseData(Context ctx, ref int minFId, ref int maxFId)
        {
            Dictionary<string, HashSet<string>> IdDict = new Dictionary<string, HashSet<string>>();
            HashSet<string> idList = new HashSet<string>();
            // TOP 10000 caps one run, and later runs pick up the remaining rows. ORDER BY FID
            // makes the first row the smallest FID and the last row the largest, which
            // UpdateStatus relies on.
            string sql = @"SELECT Top 10000 FID,FFORMID,FBASEDATAID,FALLOCATEDATE 
                            FROM T_ORG_SYNCALLOCATEDELAY 
                            WHERE FSTATUS= 0
                            ORDER BY FID ";

            bool minFIdFlag = true;
            using (IDataReader dr = DBUtils.ExecuteReader(ctx, sql))
            {
                while (dr.Read())
                {
                    // Because rows arrive in ascending order, the first row sets both bounds and
                    // later rows only move the maximum.
                    if (minFIdFlag)
                    {
                        minFId = ObjectUtils.Object2Int(dr["FID"], 0);
                        maxFId = ObjectUtils.Object2Int(dr["FID"], 0);
                        minFIdFlag = false;

                    }
                    else
                    {
                        maxFId = ObjectUtils.Object2Int(dr["FID"], 0);
                    }

                    string formId = ObjectUtils.Object2String(dr["FFORMID"]);
                    string fbaseDataId = ObjectUtils.Object2String(dr["FBASEDATAID"]);

                    // Ids are grouped by form id. For an existing form, the stored set is changed
                    // in place and put back under the same key.
                    if (!IdDict.ContainsKey(formId))
                    {
                        idList = new HashSet<string>();
                        idList.Add(fbaseDataId);
                        IdDict.Add(formId, idList);
                    }
                    else
                    {
                        idList = IdDict[formId];
                        idList.Add(fbaseDataId);
                        IdDict[formId] = idList;
                    }
                }
            }
            return IdDict;
        }

        /// <summary>
        /// 同步下发
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="formId"></param>
        /// <param name="ids"></param>
        private void SyncAllocate(Context ctx, string formId, string[] ids)
        {
            IOrganizationService organizationService = ServiceHelper.GetService<IOrganizationService>();

            HashSet<string> allocateOrgIds = organizationService.GetSyncAllocateData(ctx, ids, formId);
            // If the service returns nothing for these records, no allocation log entry is
            // written.
            if (allocateOrgIds.Count == 0)
            {
                return;
            }

            string[] allocateOrgIdArray = allocateOrgIds.ToArray();

            //下发后记录下发日志    
            SyncAllocateInfo syncAllocateInfo = new SyncAllocateInfo();
            // The returned ids are recorded with the current time for this form.
            syncAllocateInfo.UpdateAllocateTable(allocateOrgIdArray, formId, ctx, DateTime.Now, 0, 0, null);
        }
        /// <summary>
        /// 设置已经处理
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="minFId"></param>
        /// <param name="maxFId"></param>
        private void UpdateStatus(Context ctx, int minFId, int maxFId)
        {
            // Both bounds are inclusive, so a batch of one row, where min equals max, still
            // updates that row.
            string sql = @"UPDATE T_ORG_SYNCALLOCATEDELAY SET FSTATUS= 1 WHERE FID >= @MINFID AND FID<= @MAXFID";

            List<SqlParam> parameterList = new List<SqlParam>();
            parameterList.Add(new SqlParam("@MINFID", KDDbType.Int32, minFId));
            parameterList.Add(new SqlParam("@MAXFID", KDDbType.Int32, maxFId));

            DBUtils.Execute(ctx, sql, parameterList);
        }


        /// <summary>
        /// 获取上次清理日志时间
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        private DateTime GetLastCleanTime(Context ctx)
        {
            DateTime lastCleanTime;
            SystemParameterService systemParameterService = new SystemParameterService();
            DynamicObject systemProfile = systemParameterService
                .Load(ctx, 0, 0, "BOS_PlatformConfig", 0, true);

            // If the platform profile has no clean-time entry, the method returns one day before
            // the current time.
            if (DynamicObjectUtils.Contains(systemProfile, "AllocateDelayCleanTime"))
            {
                lastCleanTime = Convert.ToDateTime(systemProfile["AllocateDelayCleanTime"]);
            }
            else
            {
                lastCleanTime = DateTime.Now.AddDays(-1);
            }

            return lastCleanTime;
        }

        /// <summary>
        /// 是否需要清理表
        /// </summary>
        /// <param name="lastCleanTime"></param>
        /// <returns></returns>
        private bool NeedCleanTable(DateTime lastCleanTime)
        {
            bool result = false;

            // Cleaning is due once more than a day has passed. For example, a last clean at 08:00
            // yesterday and a current time of 09:00 today gives 09:00 yesterday, which is later
            // than 08:00, so the result is true.
            result = DateTime.Now.AddDays(-1) > lastCleanTime;

            return result;
        }

        /// <summary>
        /// 设置最后清理时间
        /// </summary>
        /// <param name="ctx"></param>
        private void SetLastCleanTime(Context ctx)
        {
            SystemParameterService systemParameterService = new SystemParameterService();
            DynamicObject systemProfile = systemParameterService.Load(ctx, 0, 0, "BOS_PlatformConfig", 0, true);

            // The new time is saved only when the profile already holds the entry. A profile
            // without it keeps returning the fallback from GetLastCleanTime.
            if (DynamicObjectUtils.Contains(systemProfile, "AllocateDelayCleanTime"))
            {
                DateTime lastCleanTime = Convert.ToDateTime(systemProfile["AllocateDelayCleanTime"]);
                systemProfile["AllocateDelayCleanTime"] = DateTime.Now;
                systemParameterService.Save(ctx, "BOS_PlatformConfig", systemProfile, 0, 0, 0);
            }
        }

        /// <summary>
        /// 获取没有处理的数据
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        private DataTable GetNotCompleteData(Context ctx)
        {
            // This uses the same status 0 filter as the batch query but has no TOP, so every
            // pending row survives the clean, including rows beyond the 10000 limit.
            string sql = @"SELECT FID,FFORMID,FBASEDATAID,FALLOCATORID,FALLOCATEDATE,FSTATUS 
                            FROM T_ORG_SYNCALLOCATEDELAY 
                            WHERE FSTATUS= 0";

            DataTable dt = DBUtils.ExecuteDataSet(ctx, sql).Tables[0];

            return dt;
        }

        /// <summary>
        /// 清空表
        /// </summary>
        /// <param name="ctx"></param>
        private void Clean(Context ctx)
        {
            // TRUNCATE removes every row, processed or not. This is why the pending rows are
            // copied out first.
            string sql = @"TRUNCATE TABLE T_ORG_SYNCALLOCATEDELAY";
            DBUtils.Execute(ctx, sql);   
        }



        /// <summary>
        /// 重新插入没有完成的数据
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="dt"></param>
        private void InsertNotCompleteData(Context ctx, DataTable dt)
        {
            List<SqlObject> sqlObjList = new List<SqlObject>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // The original FID is reused, so the reinserted rows keep their ids and their
                // order for later batches.
                long fid = ObjectUtils.Object2Int64(dt.Rows[i]["FID"], 0);
                string formId = ObjectUtils.Object2String(dt.Rows[i]["FFORMID"]);
                string baseDataId = ObjectUtils.Object2String(dt.Rows[i]["FBASEDATAID"]);
                long allocatorId = ObjectUtils.Object2Int64(dt.Rows[i]["FALLOCATORID"], 0);


                List<SqlParam> parameterList = new List<SqlParam>();
                parameterList.Add(new SqlParam("@FID", KDDbType.Int64, fid));
                parameterList.Add(new SqlParam("@FFORMID", KDDbType.AnsiString, formId));
                parameterList.Add(new SqlParam("@FBASEDATAID", KDDbType.AnsiString, baseDataId));
                parameterList.Add(new SqlParam("@FALLOCATORID", KDDbType.Int64, allocatorId));
                // The allocation date is set to the current time instead of the stored value, and
                // status is written as the string "0" so the rows stay pending.
                parameterList.Add(new SqlParam("@FALLOCATEDATE", KDDbType.DateTime, DateTime.Now));
                parameterList.Add(new SqlParam("@FSTATUS", KDDbType.AnsiString, "0"));

                string sql = @"INSERT INTO T_ORG_SYNCALLOCATEDELAY(FID, FFORMID, FBASEDATAID, FALLOCATORID, FALLOCATEDATE, FSTATUS) 
                                    VALUES
                                    (@FID, @FFORMID, @FBASEDATAID, @FALLOCATORID, @FALLOCATEDATE, @FSTATUS);";

                sqlObjList.Add(new SqlObject(sql, parameterList));
            }

            // All inserts run as one batch inside a transaction, so either every pending row is
            // restored or none is.
            using (KDTransactionScope tx = new KDTransactionScope(TransactionScopeOption.Required))
            {
                DBUtils.ExecuteBatch(ctx, sqlObjList);
                tx.Complete();
            }
        }
    }
}
