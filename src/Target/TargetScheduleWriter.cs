/*
 * Updates the status and next execute time columns of indicator settings, and decides whether a
 * scheduled task may run now. The ready check re-reads the task and, if it is due within its cycle
 * window, claims it with a conditional UPDATE that only one caller can win. After a successful
 * run, InitScheduleStatus returns the task to status 0 and UpdateExecuteTime advances its execute
 * time by whole intervals past the present. Write failures in those two methods are logged and
 * swallowed.
 */
using Kingdee.BOS.AppServer;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Target;
using Kingdee.BOS.Core.Target.Enums;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Util;
using System;
using System.Linq;
using Kingdee.BOS.App.Data;
using System.Collections.Generic;
using System.Text;


namespace Kingdee.BOS.App.Core.Target
{
    /// <summary>
    /// 指标计算任务写入器
    /// </summary>
    public class TargetScheduleWriter : AppServerObject
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="ctx"></param>
        public TargetScheduleWriter(Context ctx): base(ctx)
        {
        }

        /// <summary>
        /// 指标计算任务状态初始化
        /// </summary>
        internal void InitScheduleStatus(TargetSchedule schedule )
        {
            try
            {
                //指标设置记录的更新
                var targetsettingid = schedule.TargetId;
                // Resets the status whatever it currently is; no row changes if the id does not
                // exist.
                string sql = @"UPDATE T_BAS_TARGETSETTING SET FSTATUS='0'  WHERE FID=@FID";
                List<SqlParam> list = new List<SqlParam>()
                {
                    new SqlParam("@FID", KDDbType.AnsiString, targetsettingid)
                };
                DBUtils.Execute(this.Context, sql, list);
            }
            catch (Exception ex)
            {
                Logger.Error("BAS", string.Format("初始化指标计算任务状态异常，指标ID： '{0}'.", schedule.TargetId), ex);
            }
        }
        /// <summary>
        /// 判断指标计算任务是否达到执行时间
        /// </summary>
        /// <param name="schedule"></param>
        /// <returns></returns>
        internal bool CheckScheduleIsReadyAndUpdateStatus(TargetSchedule schedule)
        {
            var targetid = schedule.TargetId;

            // 判断指标设置是否为启用状态
            var reader = new TargetScheduleReader(this.Context);
            // The task is re-read from the database by id instead of relying on the passed object,
            // so the enabled flag, status and times are current. Null means the task is disabled,
            // in another status, or gone.
            var runSchedule = reader.GetTargetScheduleList(true, TargetEnums.ExecuteType.Schedule, targetid)
                .FirstOrDefault();
            if (runSchedule == null)
            {
                Logger.Info("BAS", string.Format("指标任务targetid :{0} 不在准备、启用状态中", targetid));
                return false;
            }
            //计划状态 未执行,队列中的根据时间来更新为运行中
            if (runSchedule.Status == TargetEnums.TargetScheduleStatus.Prepare || runSchedule.Status == TargetEnums.TargetScheduleStatus.Queue)
            {
                //判断是否已经到达执行时间点--->可以运行
                if (runSchedule.ExecuteTime <= DateTime.Now && runSchedule.ExecuteTime > runSchedule.BeginTime && runSchedule.ExecuteTime < runSchedule.EndTime)
                {
                    // Reached only when the execute time has passed and lies strictly inside the
                    // cycle window. With a blank begin and end (MinValue and MaxValue), any past
                    // execute time qualifies. An unparsed execute time of MinValue never
                    // qualifies, because it is not greater than BeginTime.
                    StringBuilder builder=new StringBuilder();
                    // The FSTATUS<>'2' condition makes the claim atomic. If two servers check the
                    // same task, only the one whose UPDATE changes the row sees 1 affected row and
                    // runs it.
                    builder.Append("UPDATE T_BAS_TARGETSETTING SET FSTATUS='2' WHERE FID=@FID AND FSTATUS<>'2'");

                    List<SqlParam> list = new List<SqlParam>()
                    {
                        new SqlParam("@FID", KDDbType.AnsiString, targetid)
                    };
                    int result = DBUtils.Execute(this.Context, builder.ToString(), list);
                    // Zero affected rows means another caller already set status 2 first.
                    if (result == 1)
                    {
                        Logger.Info("BAS", string.Format("待执行的指标计算任务:{0}", System.Environment.MachineName, targetid), true);
                        return true;
                    }
                    else
                    {
                        Logger.Info("BAS", string.Format("CheckScheduleIsReadyAndUpdateStatus失败:{0}", targetid));
                        return false;
                    }
                }
            }
            //超过2个小时还是运行状态重新设置为未执行  防止一直处于运行状态不结束
            if (runSchedule.Status == TargetEnums.TargetScheduleStatus.Runing)
            {
                // A run still marked Runing two hours after its execute time is treated as stuck
                // and reset to not executed, so a later check can claim it again.
                if ((runSchedule.ExecuteTime.AddHours(2)) <= DateTime.Now)
                {
                    List<SqlParam> resetList = new List<SqlParam>()
                    {
                        new SqlParam("@FID", KDDbType.AnsiString, targetid)
                    };
                    // The FSTATUS='2' condition resets the task only if it is still running at the
                    // moment of the update. The check returns false either way, so a later pass
                    // handles the rerun.
                    DBUtils.Execute(this.Context, "UPDATE T_BAS_TARGETSETTING SET FSTATUS='0' WHERE FID=@FID AND FSTATUS='2'", resetList);
                    return false;
                }

            }
            Logger.Debug("BAS", string.Format("skip warn schedule targetid :{1},machine:{0}", System.Environment.MachineName, targetid));
            return false;
        }

        internal void UpdateExecuteTime(TargetSchedule targetSche)
        {
            try
            {
                var targetsettingid = targetSche.TargetId;
                // Computed from the in-memory ExecuteTime, which is the value read before this
                // run.
                var execTime = GetNextExecuteTime(targetSche);
                string sql = @"UPDATE T_BAS_TARGETSETTING SET FEXECUTETIME=@FEXECUTETIME WHERE FID=@FID";
                List<SqlParam> list = new List<SqlParam>()
                {
                    new SqlParam("@FEXECUTETIME", KDDbType.DateTime, execTime),
                    new SqlParam("@FID", KDDbType.AnsiString, targetsettingid),
                };
                DBUtils.Execute(this.Context, sql, list);
            }
            catch (Exception ex)
            {
                Logger.Error("BAS", string.Format("更新指标执行时间异常，指标ID： '{0}'.", targetSche.TargetId), ex);
            }
        }
        /// <summary>
        /// Steps forward from the current execute time by whole intervals until the time is no
        /// longer in the past, so missed runs are skipped instead of replayed. For example, 08:00
        /// with a 30 Minute interval at 09:10 goes to 08:30, 09:00 and 09:30, and returns 09:30. A
        /// time already in the future is returned unchanged.
        /// </summary>
        private DateTime GetNextExecuteTime(TargetSchedule warnSchedule)
        {
            DateTime result = warnSchedule.ExecuteTime;
            // A zero or negative interval would never advance the loop, so the time is returned as
            // it is.
            if (warnSchedule.ExecuteInterval <= 0)
            {
                return result;
            }
            while (result < DateTime.Now)
            {
                switch (warnSchedule.ExecuteIntervalUnit)
                {
                    case ExecuteIntervalUnit.Minute:
                        result = result.AddMinutes(warnSchedule.ExecuteInterval);
                        break;
                    case ExecuteIntervalUnit.Day:
                        result = result.AddDays(warnSchedule.ExecuteInterval);
                        break;
                    case ExecuteIntervalUnit.Week:
                        result = result.AddDays(warnSchedule.ExecuteInterval * 7);
                        break;
                    case ExecuteIntervalUnit.Month:
                        result = result.AddMonths(warnSchedule.ExecuteInterval);
                        break;
                    case ExecuteIntervalUnit.Year:
                        result = result.AddYears(warnSchedule.ExecuteInterval);
                        break;
                    // An unknown unit also returns at once instead of looping forever.
                    default:
                        return result;
                }
            }
            return result;
        }
    }
}
