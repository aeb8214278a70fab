/*
 * Keeps scheduled-task records in the database: the main T_BAS_SCHEDULEINFO row, its
 * T_BAS_SCHEDULETYPE row and localized T_BAS_SCHEDULETYPE_L rows. Each method builds its own
 * statement or batch and runs it through DBUtils, and no state is kept between calls. The status
 * writers treat concurrent runners differently. UpdateExecuteTime and UpdateNotes leave rows that
 * are already stopped unchanged. CheckScheduleIsReadyAndUpdateStatus claims a Ready row by moving
 * it to '2' and reports whether it did so. UpdateScheduleStatus, UpdateStatus, InitScheduleStatus
 * and UpdateAutoRecoverSchedules overwrite without a guard. InsertSchedule fills in missing ids on
 * the caller's object before writing, and UpdateSchedule uses the same fallback where a schedule
 * with no type id is its own type.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using Kingdee.BOS;
using Kingdee.BOS.Core;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;
using Kingdee.BOS.App.Data;

namespace Kingdee.BOS.App.Core.ScheduleService
{
    /// <summary>
    /// Holds no fields, so every call depends only on its arguments and the database.
    /// </summary>
    public class ScheduleWriter
    {
        /// <summary>
        /// Writes the execution time, status and notes in one statement. The row count from
        /// DBUtils.Execute is discarded, so when the stop guard blocks the write the call still
        /// returns normally and the caller cannot tell that nothing changed.
        /// </summary>
        public void UpdateExecuteTime(Context ctx, Schedule schedule)
        {
            // The guard compares FSTATUS with Stop's int value as a string, because every status
            // is stored that way by the ToString calls throughout this class.
            string sql = "UPDATE T_BAS_SCHEDULEINFO SET FEXECUTETIME=@FEXECUTETIME, FSTATUS=@FSTATUS, FNOTES=@FNOTES  WHERE FSCHEDULEID=@FSCHEDULEID AND FSTATUS<>@FSTATUS1";
            List<SqlParam> parameters = new List<SqlParam>()
            {
                new SqlParam("@FEXECUTETIME", DbType.DateTime, schedule.ExecuteTime),
                new SqlParam("@FSTATUS", DbType.AnsiString, ((int)schedule.Status).ToString()),
                new SqlParam("@FNOTES", KDDbType.String, schedule.Notes),
                new SqlParam("@FSCHEDULEID", DbType.AnsiString, schedule.ScheduleId),

              //新增控制条件（检测到停止的状态立刻放弃更新），防止并发情况下，低优先级线程（开始执行）覆盖高优先级线程（执行完成，非常严重――扫描引起问题的主要原因）
              new SqlParam("@FSTATUS1", DbType.AnsiString, ((int)ScheduleStatus.Stop).ToString()),
            };

            DBUtils.Execute(ctx, sql, parameters);
        }

        /// <summary>
        /// 更新 对象的消息 
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="schedule"></param>
        public void UpdateNotes(Context ctx, Schedule schedule)
        {
            // Has the same stop guard as UpdateExecuteTime but leaves FEXECUTETIME unchanged, so
            // only the status and notes move.
            string sql = "UPDATE T_BAS_SCHEDULEINFO SET FSTATUS=@FSTATUS, FNOTES=@FNOTES  WHERE FSCHEDULEID=@FSCHEDULEID AND FSTATUS<>@FSTATUS1";
            List<SqlParam> parameters = new List<SqlParam>()
            {
                new SqlParam("@FSTATUS", DbType.AnsiString, ((int)schedule.Status).ToString()),
                new SqlParam("@FNOTES", KDDbType.String, schedule.Notes),
                new SqlParam("@FSCHEDULEID", KDDbType.AnsiString, schedule.ScheduleId),

              //新增控制条件（检测到停止的状态立刻放弃更新），防止并发情况下，低优先级线程（开始执行）覆盖高优先级线程（执行完成，非常严重――扫描引起问题的主要原因）
              new SqlParam("@FSTATUS1", DbType.AnsiString, ((int)ScheduleStatus.Stop).ToString()),
               
            };

            DBUtils.Execute(ctx, sql, parameters);
        }

       
        /// <summary>
        /// Writes only FNOTES and has no status condition, so unlike UpdateNotes it also changes
        /// stopped rows and never touches FSTATUS.
        /// </summary>
        public void UpdateNotesOnly(Context ctx, Schedule schedule)
        {
            string sql = "UPDATE T_BAS_SCHEDULEINFO SET FNOTES=@FNOTES  WHERE FSCHEDULEID=@FSCHEDULEID";
            List<SqlParam> parameters = new List<SqlParam>()
            {
                new SqlParam("@FNOTES", KDDbType.String, schedule.Notes),
                new SqlParam("@FSCHEDULEID", KDDbType.AnsiString, schedule.ScheduleId),  
            };

            DBUtils.Execute(ctx, sql, parameters);
        }

        /// <summary>
        /// 乐观锁控制，只有状态不为“执行完毕”及“检测中”的排程才能继续检测
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="schedule"></param>
        /// <returns></returns>
        public bool CheckScheduleIsReadyAndUpdateStatus(Context ctx, Schedule schedule)
        {
            // Acts as a compare-and-set in one statement: the row changes only if it still holds
            // Ready when the database applies the update. After one caller has moved it to '2', a
            // later caller's WHERE no longer matches, so that caller gets zero rows and false,
            // provided Ready's stored value is not '2'. An unknown ScheduleId also gives false.
            string sql = "UPDATE T_BAS_SCHEDULEINFO SET  FSTATUS='2'  WHERE FSCHEDULEID=@FSCHEDULEID  AND FSTATUS=@FSTATUS";
            List<SqlParam> parameters = new List<SqlParam>()
            {
                new SqlParam("@FSCHEDULEID", KDDbType.AnsiString, schedule.ScheduleId),
                new SqlParam("@FSTATUS", KDDbType.AnsiString, ((int)ScheduleStatus.Ready).ToString()),
             };

            // DBUtils.Execute returns the affected row count, which is the only signal used to
            // decide the result.
            int rowsAffected = DBUtils.Execute(ctx, sql, parameters);
            // True means this call is the one that changed the row from Ready.
            return rowsAffected > 0;
        }



        /// <summary>
        /// Only ScheduleId is taken from the passed object, and the result is whatever
        /// ScheduleReader returns for that id.
        /// </summary>
        protected Schedule GetSchedule(Context ctx, Schedule schedule)
        {
            ScheduleReader reader = new ScheduleReader();
            Schedule newSchedule = reader.GetSchedule(ctx, schedule.ScheduleId);
            return newSchedule;
        }

       /// <summary>
        /// 更新当前的检测状态
       /// （检测完毕解除检测状态）
       /// </summary>
       /// <param name="ctx"></param>
       /// <param name="scheduleId"></param>
       /// <param name="status"></param>
        public void UpdateScheduleStatus(Context ctx, string  scheduleId, ScheduleStatus status)
        {
            // Any status is written as given, so Ready also releases a row claimed (status '2') by
            // CheckScheduleIsReadyAndUpdateStatus once its check is done.
            string sql = "UPDATE T_BAS_SCHEDULEINFO SET FSTATUS=@FSTATUS WHERE FSCHEDULEID=@FSCHEDULEID ";
            // Unlike the stop-guarded writers above, this overwrites FSTATUS whatever its current
            // value is.
            List<SqlParam> parameters = new List<SqlParam>()
            {
                new SqlParam("@FSCHEDULEID", KDDbType.AnsiString, scheduleId),   
                new SqlParam("@FSTATUS", KDDbType.AnsiString, ((int)status).ToString()),
            };
            DBUtils.Execute(ctx, sql, parameters);
        }

        /// <summary>
        /// 更新排程的任务配置（修改任务时调用）
        /// </summary>
        /// <param name="ctx">用户上下文</param>
        /// <param name="schedule">排程</param>
        public void UpdateSchedule(Context ctx, Schedule schedule)
        {
            // Both updates go to DBUtils.ExecuteBatch together, so the type row's class is written
            // in the same call as the schedule's timing, cron and parameters. FISAUTOEXECUTE,
            // FAUTORECOVERYTIME, the creation fields and the localized names are not rewritten
            // here.
            System.Collections.Generic.List<SqlObject> sqlList = new System.Collections.Generic.List<SqlObject>();
            string sqlInfo = @"UPDATE T_BAS_SCHEDULEINFO SET FEXECUTEINTERVAL = @FEXECUTEINTERVAL
,FEXECUTEINTERVALUNIT=@FEXECUTEINTERVALUNIT,FEXECUTETIME=@FEXECUTETIME,FBEGINTIME=@FBEGINTIME,FENDTIME=@FENDTIME,FISASYNCJOB=@FISASYNCJOB,FSTATUS=@FSTATUS,FCRON=@FCRON,FPARAMETERS=@FPARAMETERS
WHERE FSCHEDULEID = @FSCHEDULEID ";

            List<SqlParam> paramsInfo = new List<SqlParam>();
            paramsInfo.Add(new SqlParam("@FEXECUTEINTERVAL", DbType.Int32, schedule.ExecuteInterval));
            paramsInfo.Add(new SqlParam("@FEXECUTEINTERVALUNIT", DbType.AnsiString, ((int)schedule.ExecuteIntervalUnit).ToString()));
            paramsInfo.Add(new SqlParam("@FEXECUTETIME", DbType.DateTime, schedule.ExecuteTime));
            paramsInfo.Add(new SqlParam("@FBEGINTIME", DbType.DateTime, schedule.BeginTime));
            paramsInfo.Add(new SqlParam("@FENDTIME", DbType.DateTime, schedule.EndTime));
            paramsInfo.Add(new SqlParam("@FISASYNCJOB", DbType.AnsiString, schedule.IsAsyncJob ? "1" : "0"));
            paramsInfo.Add(new SqlParam("@FSTATUS", DbType.AnsiString, ((int)schedule.Status).ToString()));
            paramsInfo.Add(new SqlParam("@FCRON", DbType.AnsiString, schedule.Cron));
            paramsInfo.Add(new SqlParam("@FPARAMETERS", DbType.String, schedule.Parameters));
            paramsInfo.Add(new SqlParam("@FSCHEDULEID", DbType.AnsiString, schedule.ScheduleId));
            sqlList.Add(new SqlObject(sqlInfo, paramsInfo));

            // The type id fallback matches InsertSchedule, which stores ScheduleId as the type id
            // when none is set. Here the passed object itself is not modified.
            sqlInfo = @"UPDATE T_BAS_SCHEDULETYPE SET FSCHEDULECLASS=@FSCHEDULECLASS WHERE FSCHEDULETYPEID = @FSCHEDULETYPEID ";
            List<SqlParam> paramsType = new List<SqlParam>();
            paramsType.Add(new SqlParam("@FSCHEDULECLASS", KDDbType.AnsiString, schedule.ScheduleClass));
            paramsType.Add(new SqlParam("@FSCHEDULETYPEID", DbType.AnsiString, schedule.ScheduleTypeId.IsNullOrEmpty() ? schedule.ScheduleId : schedule.ScheduleTypeId)); //如果没有设置typeid，那么它本身就是类型
            sqlList.Add(new SqlObject(sqlInfo, paramsType));

            DBUtils.ExecuteBatch(ctx, sqlList);
        }

        /// <summary>
        /// 新建一个排程
        /// </summary>
        /// <param name="ctx">用户上下文</param>
        /// <param name="schedule">排程</param>
        public void InsertSchedule(Context ctx, Schedule schedule)
        {
            // Builds one batch with the info row, then its type row, then one localized row per
            // non-blank name. All of them run in a single ExecuteBatch at the end.
            System.Collections.Generic.List<SqlObject> sqlList = new System.Collections.Generic.List<SqlObject>();
            string sqlInfo = @"INSERT INTO T_BAS_SCHEDULEINFO (FSCHEDULEID,FSCHEDULETYPEID,FEXECUTEINTERVAL,FEXECUTEINTERVALUNIT,FEXECUTETIME,FBEGINTIME,FENDTIME,FISASYNCJOB,FSTATUS,FCREATETIME,FCREATEUSERID,FPARAMETERS,FCRON,FISAUTOEXECUTE,FAUTORECOVERYTIME)
VALUES(@FSCHEDULEID,@FSCHEDULETYPEID,@FEXECUTEINTERVAL,@FEXECUTEINTERVALUNIT,@FEXECUTETIME,@FBEGINTIME,@FENDTIME,@FISASYNCJOB,@FSTATUS,@FCREATETIME,@FCREATEUSERID,@FPARAMETERS,@FCRON,@FISAUTOEXECUTE,@FAUTORECOVERYTIME)";
            // These assignments change the caller's Schedule, so after the call it carries the
            // generated ScheduleId and the type id that was actually stored.
            if (schedule.ScheduleId.IsNullOrEmpty())
                schedule.ScheduleId = SequentialGuid.NewGuid().ToString();
            if (schedule.ScheduleTypeId.IsNullOrEmpty())
                schedule.ScheduleTypeId = schedule.ScheduleId;//没有设置类型，那么它本身就是类型
            // The time is read once so the info row and the type row get the same creation time.
            DateTime now = new TimeService().GetSystemDateTime(ctx);

            List<SqlParam> paramsInfo = new List<SqlParam>();
            paramsInfo.Add(new SqlParam("@FSCHEDULEID", KDDbType.String, schedule.ScheduleId));
            paramsInfo.Add(new SqlParam("@FSCHEDULETYPEID", KDDbType.String, schedule.ScheduleTypeId));
            paramsInfo.Add(new SqlParam("@FEXECUTEINTERVAL", KDDbType.Int32, schedule.ExecuteInterval));
            paramsInfo.Add(new SqlParam("@FEXECUTEINTERVALUNIT", KDDbType.String, ((int)schedule.ExecuteIntervalUnit).ToString()));
            paramsInfo.Add(new SqlParam("@FEXECUTETIME", KDDbType.DateTime, schedule.ExecuteTime));
            paramsInfo.Add(new SqlParam("@FBEGINTIME", KDDbType.DateTime, schedule.BeginTime));
            paramsInfo.Add(new SqlParam("@FENDTIME", KDDbType.DateTime, schedule.EndTime));
            paramsInfo.Add(new SqlParam("@FISASYNCJOB", KDDbType.String, schedule.IsAsyncJob ? "1" : "0"));
            paramsInfo.Add(new SqlParam("@FSTATUS", KDDbType.String, ((int)schedule.Status).ToString()));
            paramsInfo.Add(new SqlParam("@FCREATETIME", KDDbType.DateTime, now));
            paramsInfo.Add(new SqlParam("@FCREATEUSERID", KDDbType.Int64, ctx.UserId));
            paramsInfo.Add(new SqlParam("@FPARAMETERS", KDDbType.String, schedule.Parameters));
            paramsInfo.Add(new SqlParam("@FCRON", KDDbType.String, schedule.Cron));
            paramsInfo.Add(new SqlParam("@FISAUTOEXECUTE", KDDbType.String, schedule.FISAutoExecute ? "1":"0"));
            // A zero recovery time is stored as 1440. Any other value, including a negative one,
            // is kept as given.
            paramsInfo.Add(new SqlParam("@FAUTORECOVERYTIME", KDDbType.Int32, (schedule.FAutoRecoveryTime == 0) ? 1440 : schedule.FAutoRecoveryTime));
            sqlList.Add(new SqlObject(sqlInfo, paramsInfo));

            sqlInfo = @"INSERT INTO T_BAS_SCHEDULETYPE (FSCHEDULETYPEID,FSCHEDULECLASS,FCREATETIME,FCREATEUSERID) VALUES(@FSCHEDULETYPEID,@FSCHEDULECLASS,@FCREATETIME,@FCREATEUSERID)";
            List<SqlParam> paramsType = new List<SqlParam>();
            paramsType.Add(new SqlParam("@FSCHEDULETYPEID", KDDbType.String, schedule.ScheduleTypeId));
            paramsType.Add(new SqlParam("@FSCHEDULECLASS", KDDbType.String, schedule.ScheduleClass));
            paramsType.Add(new SqlParam("@FCREATETIME", KDDbType.DateTime, now));
            paramsType.Add(new SqlParam("@FCREATEUSERID", KDDbType.Int64, ctx.UserId));
            sqlList.Add(new SqlObject(sqlInfo, paramsType));

            // For example, Name {5:"X", 7:" "} with Description {5:"D"} yields one localized row
            // for locale 5 with name "X" and description "D". The whitespace-only entry for 7 is
            // skipped, and a null Name queues no localized rows.
            if (schedule.Name != null)
            {
                foreach (var item in schedule.Name)
                {
                    if (!item.Value.IsNullOrEmptyOrWhiteSpace())
                    {
                        string desc = string.Empty;
                        // TryGetValue sets desc to null when the locale has no description, and
                        // the ?? below turns that into an empty string. A null Description
                        // dictionary leaves desc as string.Empty.
                        if (schedule.Description != null)
                            schedule.Description.TryGetValue(item.Key, out desc);
                        sqlInfo = @"INSERT INTO T_BAS_SCHEDULETYPE_L (FPKID,FSCHEDULETYPEID,FNAME,FDESCRIPTION,FLOCALEID) VALUES(@FPKID,@FSCHEDULETYPEID,@FNAME,@FDESCRIPTION,@FLOCALEID)";
                        List<SqlParam> paramInfoL = new List<SqlParam>();
                        // Each localized row gets its own new sequential guid as its primary key.
                        paramInfoL.Add(new SqlParam("@FPKID", KDDbType.String, SequentialGuid.NewGuid().ToString()));
                        paramInfoL.Add(new SqlParam("@FSCHEDULETYPEID", KDDbType.String, schedule.ScheduleTypeId));
                        paramInfoL.Add(new SqlParam("@FNAME", KDDbType.String, item.Value));
                        paramInfoL.Add(new SqlParam("@FDESCRIPTION", KDDbType.String, desc ?? string.Empty));
                        paramInfoL.Add(new SqlParam("@FLOCALEID", KDDbType.Int32, item.Key));
                        sqlList.Add(new SqlObject(sqlInfo, paramInfoL));
                    }
                }
            }
            DBUtils.ExecuteBatch(ctx, sqlList);
        }

        /// <summary>
        /// 删除一个排程
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="scheduleId"></param>
        public void DeleteSchedule(Context ctx, string scheduleId)
        {
            // The type id is read first because it is stored on the info row that this method
            // deletes.
            string sql = "SELECT FSCHEDULETYPEID FROM T_BAS_SCHEDULEINFO WHERE FSCHEDULEID=@FSCHEDULEID";
            List<SqlParam> parameters = new List<SqlParam>() { new SqlParam("@FSCHEDULEID", DbType.AnsiString, scheduleId) };
            var typeId = DBUtils.ExecuteScalar<string>(ctx, sql, "", parameters.ToArray());

            List<SqlObject> listSql = new List<SqlObject>();
            // When the lookup finds no row or an empty type id, no type delete is queued. The info
            // delete is still queued in either case.
            if (!string.IsNullOrEmpty(typeId))
                listSql.Add(new SqlObject("DELETE FROM T_BAS_SCHEDULETYPE WHERE FSCHEDULETYPEID=@FSCHEDULETYPEID",
                    new List<SqlParam>() { new SqlParam("@FSCHEDULETYPEID", DbType.AnsiString, typeId) }));
            listSql.Add(new SqlObject("DELETE FROM T_BAS_SCHEDULEINFO WHERE FSCHEDULEID=@FSCHEDULEID",
                new List<SqlParam>() { new SqlParam("@FSCHEDULEID", DbType.AnsiString, scheduleId) }));
            DBUtils.ExecuteBatch(ctx, listSql);
        }

        /// <summary>
        /// 系统启动或停止时,理应清空所有执行中的排程的状态
        /// </summary>
        /// <param name="ctx"></param>
        internal void InitScheduleStatus(Context ctx)
        {
            // Resets every row in Execute status to '0' across the whole table, whatever its
            // schedule id. Rows in any other status are left alone.
            StringBuilder sb = new StringBuilder();
            sb.Append("UPDATE T_BAS_SCHEDULEINFO SET  FSTATUS='0'  WHERE FSTATUS=@FSTATUS ");
            List<SqlParam> parameters = new List<SqlParam>() { new SqlParam("@FSTATUS", DbType.AnsiString, ((int)ScheduleStatus.Execute).ToString()), };
            DBUtils.Execute(ctx, sb.ToString(), parameters);
        }

        /// <summary>
        /// Writes the status from the Schedule object without a stop guard, so it can replace a
        /// Stop status.
        /// </summary>
        internal void UpdateStatus(Context ctx, Schedule schedule)
        {
            string sql = "UPDATE T_BAS_SCHEDULEINFO SET FSTATUS=@FSTATUS  WHERE FSCHEDULEID=@FSCHEDULEID";
            List<SqlParam> parameters = new List<SqlParam>()
            {
                new SqlParam("@FSTATUS", DbType.AnsiString, ((int)schedule.Status).ToString()),
                new SqlParam("@FSCHEDULEID", DbType.AnsiString, schedule.ScheduleId),  
            };
            DBUtils.Execute(ctx, sql, parameters);
        }

        /// <summary>
        /// 更新任务执行进度条
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="schedule"></param>
        public void UpdateProgress(Context ctx, Schedule schedule)
        {
            // Writes only FPROGRESS and leaves the status, notes and times untouched.
            string sql = "UPDATE T_BAS_SCHEDULEINFO SET FPROGRESS=@FPROGRESS  WHERE FSCHEDULEID=@FSCHEDULEID";
            List<SqlParam> parameters = new List<SqlParam>()
            {
                new SqlParam("@FPROGRESS", KDDbType.Int32, schedule.Progress),
                new SqlParam("@FSCHEDULEID", KDDbType.AnsiString, schedule.ScheduleId),  
            };
            DBUtils.Execute(ctx, sql, parameters);
        }

        internal int UpdateAutoRecoverSchedules(Context ctx, List<string> scheduleIds)
        {
            // A null or empty list returns 0 without a database call.
            if (scheduleIds == null || scheduleIds.Count == 0)
            {
                return 0;
            }
            // The ids go into the SQL text as literals, so each single quote is doubled and a null
            // id becomes an empty string. For example, ["a", "b'c", null] gives WHERE FSCHEDULEID
            // IN ('a','b''c','').
            IEnumerable<string> escapedIds = scheduleIds.Select(id => (id ?? string.Empty).Replace("'", "''"));
            string strWhere = string.Format(" WHERE FSCHEDULEID IN ('{0}')", string.Join("','", escapedIds));
            string sql = "UPDATE T_BAS_SCHEDULEINFO SET FSTATUS = '0' " + strWhere;
            // Every matched row is set to '0' whatever its current status. The returned value is
            // the row count the database reports for the update.
            var effectiveCount = DBUtils.Execute(ctx, sql);
            return effectiveCount;
        }

        /// <summary>
        /// 追加任务执行日志(根据参数决定是否追加日志)
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="schedule"></param>
        /// <param name="infoStatus"></param>
        internal void AppendScheduleInfoLog(Context ctx, Schedule schedule, ScheduleExecuteStatus infoStatus)
        {
            // A null schedule or a blank type id writes no log row, because log entries are keyed
            // by the schedule's type id rather than its schedule id.
            if (schedule == null || schedule.ScheduleTypeId.IsNullOrEmptyOrWhiteSpace())
            {
                return;
            }
            //记录任务排程执行日志
            SequenceReader squenceReader = new SequenceReader(ctx);

            // One value is requested from the sequence for T_BAS_SCHEDULEINFOLOG, and the first
            // one becomes the log row's key.
            Guid logId = squenceReader.GetSequence<Guid>("T_BAS_SCHEDULEINFOLOG", 1).FirstOrDefault();
            string sql = "insert into T_BAS_SCHEDULEINFOLOG(FInfoLogID,FScheduleTypeId,FINFONOTES,FInfoStatus,FLogCreateDate) values(@FInfoLogID,@FScheduleTypeId,@FINFONOTES,@FInfoStatus,@FLogCreateDate)";
            // Each call inserts a new row, so repeated calls add entries rather than replace them.
            // FLogCreateDate comes from DateTime.Now on the executing machine, not from
            // TimeService as in InsertSchedule.
            var paramsPm = new List<SqlParam>() {
                new SqlParam("@FInfoLogID", KDDbType.AnsiString, logId.ToString()),
                new SqlParam("@FScheduleTypeId", KDDbType.AnsiString, schedule.ScheduleTypeId),
                new SqlParam("@FINFONOTES", KDDbType.String, schedule.Notes),
                new SqlParam("@FInfoStatus", KDDbType.AnsiString, ((int)infoStatus).ToString()),
                new SqlParam("@FLogCreateDate", KDDbType.DateTime, DateTime.Now)
            };
            DBUtils.Execute(ctx, sql, paramsPm);
 
        }

    }
}
