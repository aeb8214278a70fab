/*
 * Runs scheduled jobs and keeps their stored state in step with each run. RunSchedule resolves the
 * job's plug-in class to an IScheduleService, asks the writer to move the schedule into a runnable
 * status, calls the plug-in's Run, then writes the result text, the next execution time and the
 * status back through ScheduleReader and ScheduleWriter. Each outcome is reported through notes,
 * optional queued messages and several kinds of schedule log sharing one per-run track code; the
 * outcomes are a missing plug-in, a schedule that is not ready, a normal return and a thrown
 * exception. The next time is computed from the interval unit, moved past the current time when it
 * has fallen behind, and pushed out to at least the minimum interval. Plug-in instances are cached
 * in static dictionaries keyed by class name, and the public CRUD members create a new reader or
 * writer per call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Util;
using Kingdee.BOS.Log;
using Kingdee.BOS.LogPlatform;
using Kingdee.BOS.Core.Log;
using Kingdee.BOS.Core.Msg;
using Kingdee.BOS.KDThread;
using Kingdee.BOS.Apm;
using Kingdee.BOS.App.Counter;
using Kingdee.BOS.App.Core.Messages;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;

namespace Kingdee.BOS.App.Core.ScheduleService
{
    /// <summary>
    /// Apart from the lazily built site text, per-run data lives in locals and on the Schedule
    /// passed in, so one instance can serve many runs.
    /// </summary>
    public class ScheduleService : IScheduleBusinessService
    {
        public ScheduleService()
        {
        }
        /// <summary>
        /// Plug-in instances keyed by the schedule's class string, used while APM is off; shared by
        /// all instances and all contexts, so one plug-in object serves every run of that class.
        /// </summary>
        private static Dictionary<string, IScheduleService> _dicService = new Dictionary<string, IScheduleService>();
        /// <summary>
        /// Same cache used while APM is open; the two are filled separately, so a class is created
        /// again in each mode.
        /// </summary>
        private static Dictionary<string, IScheduleService> _apmDicService = new Dictionary<string, IScheduleService>();
        private static Action<AsynResult> dsl;
        #region 方法

        /// <summary>
        /// 调度器初始化
        /// </summary>
        /// <remarks>初始化调度列表状态</remarks>
        public virtual void Initialize(Context ctx)
        {
            // As in the other pass-through members, a new writer is created per call and not kept.
            ScheduleWriter scheduleWriter = new ScheduleWriter();
            //初始化调度状态
            scheduleWriter.InitScheduleStatus(ctx);
        }

        /// <summary>
        /// 获取所有调度列表
        /// </summary>
        public virtual IList<Schedule> GetAllScheduleList(Context ctx)
        {
            ScheduleReader scheduleReader = new ScheduleReader();
            return scheduleReader.GetAllScheduleList(ctx);
        }
        /// <summary>
        /// 根据调度Id,获得调度列表
        /// </summary>
        public Schedule GetSchedule(Context ctx, string scheduleId)
        {
            ScheduleReader scheduleReader = new ScheduleReader();
            return scheduleReader.GetSchedule(ctx, scheduleId);
        }

        /// <summary>
        /// 根据调度类型Id,获得调度列表
        /// </summary>
        public Schedule GetScheduleByTypeId(Context ctx, string scheduleTypeId)
        {
            ScheduleReader scheduleReader = new ScheduleReader();
            return scheduleReader.GetScheduleByTypeId(ctx, scheduleTypeId);
        }

        /// <summary>
        /// Site text built on first use by GetSiteInfo and then appended to every note and message
        /// this instance writes.
        /// </summary>
        string _siteInfo = string.Empty;

        /// <summary>
        /// 运行指定调度
        /// </summary>
        public void RunSchedule(Context ctx, Schedule schedule)
        {
            // debugInfo collects a step trace for the debug log, sb builds the text stored as the
            // schedule's notes, and debugMsg builds the text for queued messages; each goes to a
            // different sink.
            StringBuilder debugInfo = new StringBuilder();
            DateTime dtBegin = DateTime.Now;
            // Captured before the run because UpdateExecuteTime overwrites schedule.ExecuteTime;
            // every log entry of this run reports the time it was due, not the next one.
            DateTime execTime = schedule.ExecuteTime;
            DateTime dtEnd = DateTime.Now;
            // One GUID per call ties together the notes, the messages and all log entries of this
            // run.
            string trackCode = Guid.NewGuid().ToString();

            // Both the schedule-time and begin-time labels are stamped with the moment this method
            // was entered, not with schedule.ExecuteTime.
            string s_ScheduleTime = (ResManager.LoadKDString("  调度时间", "002002030031992", SubSystemType.BASE) + "：{0}").FormatWith(FormatNowTime());
            string s_BeginTime = (ResManager.LoadKDString("  开始时间", "002002030031927", SubSystemType.BASE) + "：{0}").FormatWith(FormatNowTime());
            string s_TrackCode = (ResManager.LoadKDString("  跟踪标识", "002002030031803", SubSystemType.BASE) + "：{0}").FormatWith(trackCode);

            StringBuilder sb = new StringBuilder();
            string s_ExecuteResult = ResManager.LoadKDString("  执行结果", "002002030031798", SubSystemType.BASE) + "：{0}";
            string s_Reason = ResManager.LoadKDString("  原因", "002002030031799", SubSystemType.BASE) + "：{0}";

            StringBuilder debugMsg = new StringBuilder();
            string s_DebigResult = ResManager.LoadKDString("  调度结果", "002002030031801", SubSystemType.BASE) + "：{0}";
            string s_DebigReason = ResManager.LoadKDString("  原因", "002002030031799", SubSystemType.BASE) + "：{0}";

            debugMsg.Append(s_ScheduleTime);

            try
            {
                debugInfo.AppendLine("开始执行ScheduleService.RunSchedule");
                debugInfo.AppendLine("开始执行ScheduleService.GetScheduleService");
                //载入调度
                string errMsgCreateService = string.Empty;
                // An unresolvable class yields null; errMsgCreateService is filled only on the
                // call that first tried to create it, because later calls read the cached null.
                IScheduleService service = GetScheduleService(schedule.ScheduleClass, ref errMsgCreateService);
                debugInfo.AppendLine("完成执行ScheduleService.GetScheduleService");
                // Missing plug-in: nothing runs and no status is assigned; the notes are
                // rewritten, an Error entry is appended to the info log, and the debug and
                // business logs record RunResult.Error.
                if (service == null)
                {
                    string s_ServicePlugInError = ResManager.LoadKDString("服务插件无效", "002002030031804", SubSystemType.BASE) + "," + errMsgCreateService;
                    sb.Append(ResManager.LoadKDString("计划未执行", "002002030031805", SubSystemType.BASE)).AppendFormat(s_Reason, s_ServicePlugInError).Append(s_ScheduleTime);
                    sb.Append(GetSiteInfo());
                    //更新执行计划
                    UpdateScheduleNotesOnly(ctx, schedule, sb);

                    //追加执行计划消息，区分跟踪标识和原因，降低日志大小
                    AppendScheduleInfoLog(ctx, schedule, ScheduleExecuteStatus.Error);

                    debugMsg.AppendFormat(s_DebigResult, ResManager.LoadKDString("计划未执行", "002002030031805", SubSystemType.BASE)).AppendFormat(s_DebigReason, s_ServicePlugInError);
                    debugMsg.Append(GetSiteInfo());
                    AddScheduelMsg(ctx, schedule, ScheduelMsgType.Info, debugMsg.ToString());

                    debugInfo.Append(sb.ToString());
                    dtEnd = DateTime.Now;
                    WriteDebugLog(schedule, trackCode, execTime, dtBegin, dtEnd, RunResult.Error, debugInfo.ToString());
                    WriteBusinessLog(schedule, trackCode, execTime, dtBegin, dtEnd, RunResult.Error, schedule.Notes);
                    return;
                }
                //更新执行计划状态：（新建，执行中 → 执行中），控制计划是否可执行
                if (!CheckScheduleIsReadyAndUpdateStatus(ctx, schedule))
                {
                    // The writer did not admit the run, so nothing executes. If the in-memory copy
                    // still says New, the stored status is read again so the reported reason shows
                    // the current stored status rather than the stale copy.
                    ScheduleStatus status = schedule.Status;
                    //进一步检查实时的执行计划状态
                    if (schedule.Status == ScheduleStatus.New)
                    {
                        status = ScheduleReader.GetScheduleStatus(ctx, schedule.ScheduleId);
                    }
                    string s_Status = EnumHelper.GetEnumDescByValue<ScheduleStatus>(status.ToString());
                    string s_ScheduleStatus = ResManager.LoadKDString("执行计划处于", "002002030031809", SubSystemType.BASE) + "{0}" + ResManager.LoadKDString("状态", "002002030031810", SubSystemType.BASE);
                    string s_CanNotExec = string.Format(s_ScheduleStatus, s_Status);

                    // Notes are stored only when the stored status is Exception or the in-memory
                    // copy is Run; in the other cases the refusal goes only to the queued message
                    // and the logs.
                    if (status == ScheduleStatus.Exception || schedule.Status == ScheduleStatus.Run)
                    {
                        sb.Append(ResManager.LoadKDString("计划未执行", "002002030031805", SubSystemType.BASE)).AppendFormat(s_Reason, s_CanNotExec).Append(s_ScheduleTime);
                        sb.Append(GetSiteInfo());
                        //更新执行计划
                        UpdateScheduleNotesOnly(ctx, schedule, sb);
                    }
                    debugMsg.AppendFormat(s_DebigResult, ResManager.LoadKDString("计划未执行", "002002030031805", SubSystemType.BASE)).AppendFormat(s_DebigReason, s_CanNotExec);
                    debugMsg.Append(GetSiteInfo());
                    AddScheduelMsg(ctx, schedule, ScheduelMsgType.Info, debugMsg.ToString());

                    debugInfo.AppendLine(schedule.Notes);
                    dtEnd = DateTime.Now;
                    WriteDebugLog(schedule, trackCode, execTime, dtBegin, dtEnd, RunResult.Error, debugInfo.ToString());
                    WriteBusinessLog(schedule, trackCode, execTime, dtBegin, dtEnd, RunResult.Error, schedule.Notes);
                    return;
                }
                try
                {
                    // From here the run has been admitted; the start message carries the track
                    // code so it can be matched with the result reported later.
                    debugMsg.AppendFormat(s_DebigResult, ResManager.LoadKDString("计划开始执行", "002002030031811", SubSystemType.BASE)).Append(s_TrackCode);
                    AddScheduelMsg(ctx, schedule, ScheduelMsgType.Info, debugMsg.ToString());
                    sb.Clear();

                    bool isOutAcctgSelf = false;
                    // Only a schedule whose class string equals this exact value, compared with
                    // ordinal string equality, is wrapped in a counter; any other class skips
                    // counting.
                    string clsOutAcctgServiceName = "Kingdee.K3.FIN.App.Core.OutAcctg.AcctgStencilService, Kingdee.K3.FIN.App.Core"; //按类型判断是否需要计数
                    if (schedule.ScheduleClass == clsOutAcctgServiceName)
                    {
                        isOutAcctgSelf = true;
                    }
                    else
                    {
                        isOutAcctgSelf = false;
                    }
                    CounterInfo counterInfo = null;
                    UECounter uecout = null;

                    // Counting starts before Run and is ended and committed only after a run that
                    // returned; when an exception is thrown the counter is neither ended nor
                    // committed.
                    if (isOutAcctgSelf)
                    {
                        counterInfo = new CounterInfo();
                        uecout = new UECounter(ctx);
                        uecout.Add(counterInfo);
                        counterInfo.BeginCount();
                    }

                    //执行计划运行中
                    schedule.Status = ScheduleStatus.Run;
                    // Notes are cleared so that any text present after Run was written by the
                    // plug-in; empty notes later become the generic success text.
                    schedule.Notes = string.Empty;
                    debugInfo.AppendLine("开始执行IScheduleService.Run");
                    //调度运行
                    service.Run(ctx, schedule);
                    debugInfo.AppendLine("完成执行IScheduleService.Run");
                    // Example: a plug-in that leaves Notes empty gets the localized success text,
                    // while one that sets Notes to a warning keeps that warning; both are followed
                    // by begin time, finish time, track code and site.
                    string s_Result = (schedule.Notes == string.Empty ? ResManager.LoadKDString("成功完成执行", "002002030031864", SubSystemType.BASE)
                                                                        : schedule.Notes);
                    string s_FinishTime = string.Format(ResManager.LoadKDString("  完成时间：{0}", "002002030031865", SubSystemType.BASE), FormatNowTime());
                    sb.Append(s_Result).Append(s_BeginTime).Append(s_FinishTime).Append(s_TrackCode);
                    sb.Append(GetSiteInfo());
                    schedule.Notes = sb.ToString();

                    //更新执行计划状态
                    //“忽略异常”模式，执行后还保持异常状态
                    if (schedule.Status != ScheduleStatus.Exception)
                    {
                        // A plug-in may set Status to Exception to keep the schedule flagged after
                        // a normal return; any other status, including Run, goes back to New so
                        // the schedule can be started again.
                        schedule.Status = ScheduleStatus.New;
                    }
                    //更新执行时间
                    if (schedule.IsDebug)
                    {
                        //更新执行计划
                        UpdateScheduleNotes(ctx, schedule);
                        //写日志
                        WriteLog(ctx, schedule);
                    }
                    else
                    {
                        // Debug runs (the branch above) store only the notes and write an
                        // operation log, leaving ExecuteTime where it was; normal runs advance
                        // ExecuteTime here.
                        debugInfo.AppendLine("开始执行ScheduleService.UpdateExecuteTime");
                        UpdateExecuteTime(ctx, schedule);
                        debugInfo.AppendLine("完成执行ScheduleService.UpdateExecuteTime");
                    }

                    // uecout is non-null whenever counterInfo is, since both are created together
                    // above.
                    if (isOutAcctgSelf && counterInfo != null)
                    {
                        counterInfo.EndCount();
                        uecout.Commit();
                    }
                    //追加执行计划消息
                    AppendScheduleInfoLog(ctx, schedule, ScheduleExecuteStatus.Success);
                    // Successful runs are reported under the IgnorException message type, so only
                    // configs that list that type receive them.
                    AddScheduelMsg(ctx, schedule, ScheduelMsgType.IgnorException, sb.ToString());
                    debugInfo.AppendLine("完成执行ScheduleService.RunSchedule");
                    debugInfo.AppendLine(schedule.Notes);
                    dtEnd = DateTime.Now;
                    // Only successful runs write a monitor entry with the elapsed time.
                    WriteMonitorLog(schedule, trackCode, execTime, RunResult.Succeed, dtBegin, dtEnd);
                    WriteDebugLog(schedule, trackCode, execTime, dtBegin, dtEnd, RunResult.Succeed, debugInfo.ToString());
                    WriteBusinessLog(schedule, trackCode, execTime, dtBegin, dtEnd, RunResult.Succeed, schedule.Notes);
                }
                catch (Exception ex)
                {
                    // An exception from the plug-in or from the bookkeeping after it lands here.
                    // When ExceptionType is ExecTerminateCauseByFAutoRecovery the schedule returns
                    // to New and only its notes are written; otherwise a Run status becomes Error,
                    // and any other status, such as an Exception set by the plug-in, is kept.
                    bool isTerminateCauseByFAutoRecovery = false;
                    if (schedule.ExceptionType == ScheduleExceptionType.ExecTerminateCauseByFAutoRecovery)
                    {
                        schedule.Status = ScheduleStatus.New;
                        string s_Exception = string.Format(ResManager.LoadKDString("执行中的计划被异常恢复机制终止，发生时间：{0}", "002002030031813", SubSystemType.BASE),
                                                                                   FormatNowTime());
                        sb.Append(s_Exception).Append(s_BeginTime).Append(s_TrackCode).Append(GetSiteInfo());
                        isTerminateCauseByFAutoRecovery = true;
                    }
                    else
                    {
                        //修改计划状态为出错
                        if (schedule.Status == ScheduleStatus.Run)
                        {
                            schedule.Status = ScheduleStatus.Error;
                        }
                        string s_Exception = string.Format(ResManager.LoadKDString("执行出错，出错时间：{0}", "002002030031814", SubSystemType.BASE), FormatNowTime());
                        // The reason carries both the exception message and its stack trace, so
                        // stored notes can be long.
                        string s_ExceptionInfo = string.Format("{0}，" + ResManager.LoadKDString("堆栈", "002002030031816", SubSystemType.BASE) + "：{1}", ex.Message, ex.StackTrace);
                        sb.Append(s_Exception).Append(s_BeginTime).AppendFormat(s_Reason, s_ExceptionInfo).Append(s_TrackCode).Append(GetSiteInfo());
                    }
                    // Notes set by the plug-in before it threw take precedence over the generated
                    // error text; that generated text still goes into the queued message.
                    schedule.Notes = schedule.Notes == string.Empty ? sb.ToString() : schedule.Notes;
                    //更新执行时间合并到一次数据库访问中
                    if (isTerminateCauseByFAutoRecovery)
                    {
                        // This path skips UpdateExecuteTime, so ExecuteTime is not advanced for a
                        // run ended by the recovery sweep.
                        UpdateScheduleNotesOnly(ctx, schedule);
                    }
                    else
                    {
                        UpdateExecuteTime(ctx, schedule);
                    }

                    //追加执行计划消息
                    AppendScheduleInfoLog(ctx, schedule, ScheduleExecuteStatus.Error);
                    AddScheduelMsg(ctx, schedule, ScheduelMsgType.Error, sb.ToString());

                    debugInfo.AppendFormat("执行任务失败！错误消息:\r\n  Message:{0} \r\n StackTrace:{1}", ex.Message, ex.StackTrace);
                    dtEnd = DateTime.Now;
                    WriteErrorLog(schedule, trackCode, execTime, dtBegin, dtEnd, RunResult.Error,
                        " Message:{0} \r\n StackTrace:{1}".FormatWith(ex.Message, ex.StackTrace));
                    WriteBusinessLog(schedule, trackCode, execTime, dtBegin, dtEnd, RunResult.Error,
                        "执行任务失败！错误消息:\r\n  Message:{0} \r\n StackTrace:{1}".FormatWith(ex.Message, ex.StackTrace));
                    WriteDebugLog(schedule, trackCode, execTime, dtBegin, dtEnd, RunResult.Error, debugInfo.ToString());

                    // The schedule id is put in front so the shared error log can be traced back
                    // to a schedule.
                    string errorMsg = ResManager.LoadKDString("ScheduleId:【{0}】的执行计划; ", "002002030033298", SubSystemType.BASE).FormatWithInvariant(schedule.ScheduleId) + sb.ToString();
                    Logger.Error("K3CloudJob", "RunSchedule", new Exception(errorMsg));

                    // Debug runs also write the operation log on failure, carrying the error
                    // notes.
                    if (schedule.IsDebug)
                    {
                        WriteLog(ctx, schedule);
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached when resolving the plug-in, the readiness check, an early-return branch
                // or the inner catch throws. The notes become the schedule time plus the whole
                // trace so far, and no status is assigned in this block.
                debugInfo.AppendFormat("执行任务失败！错误消息:\r\n  Message:{0} \r\n StackTrace:{1}", ex.Message, ex.StackTrace);
                dtEnd = DateTime.Now;
                WriteErrorLog(schedule, trackCode, execTime, dtBegin, dtEnd, RunResult.Error, " Message:{0} \r\n StackTrace:{1}".FormatWith(ex.Message, ex.StackTrace));
                WriteBusinessLog(schedule, trackCode, execTime, dtBegin, dtEnd, RunResult.Error, "执行任务失败！错误消息:\r\n Message:{0} \r\n StackTrace:{1}".FormatWith(ex.Message, ex.StackTrace));
                WriteDebugLog(schedule, trackCode, execTime, dtBegin, dtEnd, RunResult.Error, debugInfo.ToString());
                Logger.Error("K3CloudJob", "RunSchedule", ex);
                sb.Clear();
                sb.Append(s_ScheduleTime).Append(debugInfo.ToString());
                UpdateScheduleNotesOnly(ctx, schedule, sb);

                debugMsg.Clear();
                debugMsg.Append(s_BeginTime).Append(GetSiteInfo()).Append(debugInfo.ToString());
                AddScheduelMsg(ctx, schedule, ScheduelMsgType.Error, debugMsg.ToString());
            }
        }
        /// <summary>
        /// 获得计划运行进程
        /// </summary>
        public int GetSchedulProgress(Context ctx, string scheduleId)
        {
            ScheduleReader scheduleReader = new ScheduleReader();
            return scheduleReader.GetSchedulProgress(ctx, scheduleId);
        }
        /// <summary>
        /// 更新计划运行进程
        /// </summary>
        public void UpdateProgress(Context ctx, Schedule schedule)
        {
            ScheduleWriter scheduleWriter = new ScheduleWriter();
            scheduleWriter.UpdateProgress(ctx, schedule);
        }

        /// <summary>
        /// Operation-log entry used for debug runs, keyed by ScheduleId under the schedule-type
        /// object; the description joins the type id, a localized test label and the current notes.
        /// </summary>
        void WriteLog(Context ctx, Schedule schedule)
        {
            ILogService logService = ServiceHelper.GetService<ILogService>();
            LogObject lobj = new LogObject
            {
                Description = string.Format(ResManager.LoadKDString("任务[{0}]", "002002030030858", SubSystemType.BASE), schedule.ScheduleTypeId) + ResManager.LoadKDString("测试", "002002030030859", SubSystemType.BASE) + schedule.Notes,
                Environment = OperatingEnvironment.BIZ,
                ObjectTypeId = "BOS_SCHEDULETYPE",
                OperateName = ResManager.LoadKDString("测试", "002002030030859", SubSystemType.BASE),
                pkValue = schedule.ScheduleId
            };
            logService.WriteLog(ctx, lobj);
        }
        /// <summary>
        /// 更新状态
        /// </summary>
        /// <param name="schedule"></param>
        protected virtual void UpdateStatus(Context ctx, Schedule schedule)
        {
            // Whatever status the caller set, the passed object is reset to New before it is
            // written.
            ScheduleWriter scheduleWriter = new ScheduleWriter();
            schedule.Status = ScheduleStatus.New;
            scheduleWriter.UpdateStatus(ctx, schedule);
        }

        /// <summary>
        /// 检查执行计划的状态，达到队列状态后，立即更新执行计划状态，返回最新计划状态
        /// </summary>
        protected virtual bool CheckScheduleIsReadyAndUpdateStatus(Context ctx, Schedule schedule)
        {
            // RunSchedule treats false as a refusal to run and true as permission to go ahead.
            ScheduleWriter scheduleWriter = new ScheduleWriter();
            return scheduleWriter.CheckScheduleIsReadyAndUpdateStatus(ctx, schedule);
        }

        /// <summary>
        /// 更新执行时间
        /// </summary>
        /// <param name="schedule"></param>
        protected virtual void UpdateExecuteTime(Context ctx, Schedule schedule)
        {
            // When no next time can be found, for example a cron schedule with no further firing
            // time or a unit outside the switch, nothing is written by this call.
            DateTime? executeTime = GetScheduleNextExecuteTime(schedule);
            if (executeTime != null)
            {
                // lock(this) serializes writes made through this instance only; separate instances
                // of the class do not exclude each other.
                lock (this)
                {
                    schedule.ExecuteTime = executeTime.Value;
                    ScheduleWriter scheduleWriter = new ScheduleWriter();
                    scheduleWriter.UpdateExecuteTime(ctx, schedule);
                }
            }
        }

        void UpdateScheduleNotes(Context ctx, Schedule schedule, StringBuilder strB = null)
        {
            // A null or blank builder leaves schedule.Notes untouched, so callers can pass nothing
            // to store notes they set directly on the schedule.
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(strB))
            {
                schedule.Notes = strB.ToString();
            }
            lock (this)
            {
                ScheduleWriter scheduleWriter = new ScheduleWriter();
                scheduleWriter.UpdateNotes(ctx, schedule);
            }
        }

        void UpdateScheduleNotesOnly(Context ctx, Schedule schedule, StringBuilder strB = null)
        {
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(strB))
            {
                schedule.Notes = strB.ToString();
            }
            // Same as UpdateScheduleNotes except that the writer's UpdateNotesOnly is called
            // instead of UpdateNotes.
            lock (this)
            {
                ScheduleWriter scheduleWriter = new ScheduleWriter();
                scheduleWriter.UpdateNotesOnly(ctx, schedule);
            }
        }

        /// <summary>
        /// Moves ExecuteTime one interval forward in place, whereas GetNextExecuteTime returns the
        /// value and leaves the schedule unchanged. Example: unit Week with interval 2 adds 14
        /// days; for cron, ExecuteTime is kept when there is no later valid time.
        /// </summary>
        protected virtual void UpdateScheduleNextExecuteTime(Schedule schedule)
        {
            switch (schedule.ExecuteIntervalUnit)
            {
                case ExecuteIntervalUnit.Min:
                    schedule.ExecuteTime = schedule.ExecuteTime.AddMinutes(schedule.ExecuteInterval);
                    break;
                case ExecuteIntervalUnit.Day:
                    schedule.ExecuteTime = schedule.ExecuteTime.AddDays(schedule.ExecuteInterval);
                    break;
                case ExecuteIntervalUnit.Week:
                    schedule.ExecuteTime = schedule.ExecuteTime.AddDays(schedule.ExecuteInterval * 7);
                    break;
                case ExecuteIntervalUnit.Month:
                    schedule.ExecuteTime = schedule.ExecuteTime.AddMonths(schedule.ExecuteInterval);
                    break;
                case ExecuteIntervalUnit.Year:
                    schedule.ExecuteTime = schedule.ExecuteTime.AddYears(schedule.ExecuteInterval);
                    break;
                case ExecuteIntervalUnit.Corn:
                    if (schedule.CronExpression != null)
                    {
                        // The offset's DateTime part has unspecified kind, which ToLocalTime
                        // treats as UTC before converting to local time.
                        var nextTime = schedule.CronExpression.GetNextValidTimeAfter(new DateTimeOffset(schedule.ExecuteTime));
                        if (nextTime != null)
                        {
                            schedule.ExecuteTime = nextTime.Value.DateTime.ToLocalTime();
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// 获得调度的下一次执行时间
        /// </summary>
        private DateTime? GetScheduleNextExecuteTime(Schedule schedule)
        {
            // Example: unit Min, interval 30, ExecuteTime 10:00, now 11:10. The single step gives
            // 10:30, which is past, so GetRealNextTime moves it to 11:30; with MinExecuteInterval
            // 30, 11:30 is only 20 minutes away, so the result becomes 11:40.
            DateTime? nextTime = GetNextExecuteTime(schedule);
            //执行时间小于当前时间，
            if (nextTime != null && (nextTime < DateTime.Now))
            {
                nextTime = GetRealNextTime((DateTime)nextTime, schedule);
            }
            //获得计划最小间隔时间，如当前执行计划，最小间隔时间是10分钟，
            //下一次执行时间是1分钟后，则实际下一次执行时间是当前时间加最小间隔时间
            if (nextTime != null && schedule.MinExecuteInterval > 0)
            {
                TimeSpan difTime = ((DateTime)nextTime).Subtract(DateTime.Now);
                if (difTime.TotalMinutes < schedule.MinExecuteInterval)
                {
                    // The minimum is counted from now rather than from the computed time, so the
                    // gap becomes exactly MinExecuteInterval minutes.
                    nextTime = DateTime.Now.AddMinutes(schedule.MinExecuteInterval);
                }
            }
            return nextTime;
        }
        /// <summary>
        /// Minute-based units step forward on the original grid; Month and Year are stepped by a
        /// fixed 1 or 12 months through GetRecursiveNextTime; cron takes the next valid time after
        /// now. A non-positive minute count, or cron without a later time, gives null.
        /// </summary>
        private DateTime? GetRealNextTime(DateTime nextTime, Schedule schedule)
        {
            int totalIntervalMin = 0;
            int totalIntervalMonth = 0;
            switch (schedule.ExecuteIntervalUnit)
            {
                case ExecuteIntervalUnit.Min:
                    totalIntervalMin = schedule.ExecuteInterval;
                    break;
                case ExecuteIntervalUnit.Day:
                    totalIntervalMin = schedule.ExecuteInterval * 24 * 60;
                    break;
                case ExecuteIntervalUnit.Week:
                    totalIntervalMin = schedule.ExecuteInterval * 7 * 24 * 60;
                    break;
                case ExecuteIntervalUnit.Month:
                    totalIntervalMonth = 1;
                    break;
                case ExecuteIntervalUnit.Year:
                    totalIntervalMonth = 12;
                    break;
                case ExecuteIntervalUnit.Corn:
                    if (schedule.CronExpression != null)
                    {
                        var realNextTime = schedule.CronExpression.GetNextValidTimeAfter(new DateTimeOffset(DateTime.Now));
                        if (realNextTime != null)
                        {
                            return realNextTime.Value.DateTime.ToLocalTime();
                        }
                    }
                    break;
            }

            if (totalIntervalMin > 0)
            {
                // Ceiling rounds up to whole intervals so the result lies at or after now and
                // stays on the original grid. Example: nextTime 08:00, now 09:05, interval 60: 65
                // minutes over 60 rounds up to 2, giving 10:00.
                double subMin = DateTime.Now.Subtract(nextTime).TotalMinutes;
                double subMinInterval = Math.Ceiling(subMin / (double)totalIntervalMin);
                return nextTime.AddMinutes(subMinInterval * (double)totalIntervalMin);
            }
            if (totalIntervalMonth > 0)
            {
                return GetRecursiveNextTime(nextTime, totalIntervalMonth);
            }
            return null;
        }
        private DateTime GetRecursiveNextTime(DateTime nextTime, int intervalMonth)
        {
            // This returns the first step that is after now. For example, with a monthly schedule
            // at 1 Jan and now at 15 Mar, it walks 1 Feb, 1 Mar and then 1 Apr, and returns 1 Apr
            // because it is after now. The recursion depth
            // grows by one for each missed step.
            DateTime tmpTime = nextTime.AddMonths(intervalMonth);
            // The comparison is strict, so a step landing exactly on now is skipped and the next
            // one returned.
            if (tmpTime > DateTime.Now)
            {
                return tmpTime;
            }
            else
            {
                return GetRecursiveNextTime(tmpTime, intervalMonth);
            }
        }
        /// <summary>
        /// 更新调度列表
        /// </summary>
        public void UpdateSchedule(Context ctx, Schedule schedule)
        {
            ScheduleWriter scheduleWriter = new ScheduleWriter();
            scheduleWriter.UpdateSchedule(ctx, schedule);
        }

        /// <summary>
        /// 更新执行计划的状态
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="scheduleId">执行计划Id</param>
        /// <param name="status">状态的值</param>
        public void UpdateScheduleStatus(Context ctx, string scheduleId, ScheduleStatus status)
        {
            ScheduleWriter scheduleWriter = new ScheduleWriter();
            scheduleWriter.UpdateScheduleStatus(ctx, scheduleId, status);
        }
        /// <summary>
        /// 插入调度列表
        /// </summary>
        public void InsertSchedule(Context ctx, Schedule schedule)
        {
            ScheduleWriter scheduleWriter = new ScheduleWriter();
            scheduleWriter.InsertSchedule(ctx, schedule);
        }
        /// <summary>
        /// 删除调度列表
        /// </summary>
        public void DeleteSchedule(Context ctx, string scheduleId)
        {
            ScheduleWriter scheduleWriter = new ScheduleWriter();
            scheduleWriter.DeleteSchedule(ctx, scheduleId);
        }

        /// <summary>
        /// 增加执行计划信息
        /// </summary>
        private void AppendScheduleInfoLog(Context ctx, Schedule schedule, ScheduleExecuteStatus status)
        {
            // RunSchedule calls this with Success or Error after a run and for a missing plug-in,
            // but not when the schedule was refused as not ready.
            ScheduleWriter scheduleWriter = new ScheduleWriter();
            //追加执行计划消息
            scheduleWriter.AppendScheduleInfoLog(ctx, schedule, status);
        }

        /// <summary>
        /// Double-checked lookup: the key is tested, then tested again under the dictionary lock
        /// before adding, so threads racing on a new class add it once. A failed creation caches
        /// null, so the detailed error text appears only on the first attempt.
        /// </summary>
        private IScheduleService GetScheduleService(string scheduleClass, ref string errMsgCreateService)
        {
            if (ApmConfig.IsOpenApm())
            {
                if (!_apmDicService.ContainsKey(scheduleClass))
                {
                    lock (_apmDicService)
                    {
                        if (!_apmDicService.ContainsKey(scheduleClass))
                        {
                            _apmDicService.Add(scheduleClass, CreateScheduleService(scheduleClass, ref errMsgCreateService));
                        }
                    }
                }
                return _apmDicService[scheduleClass];
            }

            if (!_dicService.ContainsKey(scheduleClass))
            {
                lock (_dicService)
                {
                    if (!_dicService.ContainsKey(scheduleClass))
                    {
                        _dicService.Add(scheduleClass, CreateScheduleService(scheduleClass, ref errMsgCreateService));
                    }
                }
            }
            return _dicService[scheduleClass];
            
        }

        private IScheduleService CreateScheduleService(string scheduleClass, ref string errMsgCreateService)
        {
            // The type is resolved from its name and the plug-in is then built through
            // ApmProxyHelper rather than by a direct constructor call.
            Type t = TypesContainer.GetOrRegister(scheduleClass);
            if (t == null)
            {
                // The text names the machine and physical path so a missing class can be tied to
                // the server where it could not be found.
                errMsgCreateService = string.Format("Machine Name: {0} ; Dirtionary: {1} ; Class in not Exist : {2}",
                    Environment.MachineName, PathUtils.GetPhysicalPath(""), scheduleClass);
                Logger.Info("K3CloudJob", errMsgCreateService);
                return null;
            }
            return ApmProxyHelper.CreateProxy<IScheduleService>(t);
        }

        /// <summary>
        /// Returns at once when the schedule has no message configs. Otherwise the work is queued
        /// on MainWorker together with a callback, and the callback below logs failures that carry
        /// an exception.
        /// </summary>
        private void AddScheduelMsg(Context ctx, Schedule schedule, ScheduelMsgType msgType, string extraMsg = " ")
        {
            List<ScheduleMsgConfig> lstConfig = schedule.MsgConfigs;
            if (lstConfig == null
                || (lstConfig.Count() == 0))
            {
                return;
            }
            MainWorker.QuequeTask(ctx, () =>
            {

                char[] splitStr = new char[] { ',' };
                // Configs list message types as comma-separated numbers. Example: a type with
                // value 3 matches MsgTypes "1,3" but not "1, 3", because the parts are not
                // trimmed.
                string msgTypeKey = ((int)msgType).ToString();
                bool existMsg = lstConfig.Any(e => !string.IsNullOrEmpty(e.MsgTypes) && e.MsgTypes.Split(splitStr).Any(x => x == msgTypeKey));
                if (existMsg)
                {
                    //添加系统消息
                    ScheduleMsgDal dal = new ScheduleMsgDal();
                    // A stored message is written once per matching call, not once per matching
                    // config.
                    ScheduleMsg msg = new ScheduleMsg();
                    msg.MsgDetail = extraMsg;
                    msg.HappenTime = DateTime.Now;
                    msg.MsgType = (int)msgType;
                    msg.ScheduleTypeId = schedule.ScheduleTypeId;
                    dal.InsertScheduleMsg(ctx, msg);
                    //添加消息 
                    if (msgType == ScheduelMsgType.Error)
                    {
                        // Error messages also notify the receivers of every matching config
                        // through the platform message service, with the current user as sender.
                        Message message = new Message(Message.MessageDynamicObjectType);
                        message.Title = string.Format("执行计划【{0}】运行时发生异常。", schedule.Name.ToString());
                        message.Content = extraMsg;
                        message.SenderId = ctx.UserId;
                        message.ObjectTypeId = "BOS_SCHEDULETYPE";
                        // This lambda uses the same null check as above, so a config with an
                        // empty MsgTypes is skipped. Receivers that do not convert to
                        // a number become 0.
                        var msgReceivers = lstConfig.Where(x => !string.IsNullOrEmpty(x.MsgTypes) && x.MsgTypes.Split(splitStr).Any(y => y == msgTypeKey)).Select(x => ObjectUtils.Object2Int64(x.MsgReceiver, 0)).ToArray();
                        BOSBasicPlatformMessageService.SendSimpleMessage(ctx, BPMsgSourceNumber.BSBDTask, new List<Message>() { message }, msgReceivers);
                    }
                }
            },
            new Action<AsynResult>(ar =>
            {
                if (!ar.Success && ar.Exception != null)
                {
                    Kingdee.BOS.Log.Logger.Error("AddScheduelMsg", "增加执行计划消息出错。", ar.Exception);
                }
            }));
        }

        /// <summary>
        /// Joins DBId and scheduleId with an underscore; ctx.DBId "A" and id "7" give "A_7".
        /// </summary>
        private string GetOnlyTypeId(Context ctx, string scheduleId)
        {
            return ctx.DBId + "_" + scheduleId;
        }

        /// <summary>
        /// 自动恢复执行中执行计划
        /// </summary>
        public void UpdateAutoRecoverSchedules(Context ctx)
        {
            // Any exception stops the sweep and only its message is logged at Info level, so
            // schedules after the failing one keep their state until a later call.
            try
            {
                ScheduleReader reader = new ScheduleReader();
                ScheduleWriter writer = new ScheduleWriter();
                List<Schedule> recoverList = new List<Schedule>();

                var scheduleList = reader.GetAutoRecoverSchedules(ctx);
                foreach (var schedule in scheduleList)
                {
                    //如果执行计划的执行时间加允许的最大执行时间小于当前时间，也就是计划允许执行的时间已经超时，则要自动恢复这个计划
                    TimeSpan span = (DateTime.Now - schedule.ExecuteTime);
                    // Both limits must be met, so the wait is never shorter than 10 minutes.
                    // Example: FAutoRecoveryTime 5 and an ExecuteTime 8 minutes ago is left alone;
                    // at 12 minutes the schedule is reset.
                    if (span.TotalMinutes >= schedule.FAutoRecoveryTime
                        && span.TotalMinutes >= 10)
                    {
                        recoverList.Add(schedule);
                    }
                }

                foreach (var schedule in recoverList)
                {
                    string recoverTime = ResManager.LoadKDString(" 恢复时间:", "002002030032023", SubSystemType.BASE) + FormatNowTime();
                    schedule.Notes = ResManager.LoadKDString("执行计划异常被自动恢复!", "002002030032022", SubSystemType.BASE) + recoverTime;
                    // Set back to New so it can be started again; the message text then appends
                    // recoverTime once more after notes that already end with it.
                    schedule.Status = ScheduleStatus.New;
                    UpdateScheduleNotes(ctx, schedule);
                    AddScheduelMsg(ctx, schedule, ScheduelMsgType.Error, schedule.Notes + recoverTime);
                }
            }
            catch (Exception ex)
            {
                Logger.Info("Schedule_UpdateAutoRecoverSchedules", ex.Message);
            }
        }

        /// <summary>
        /// 获得该调度的下一次执行时间。只是简单判断，不做循环判断
        /// </summary>
        private DateTime? GetNextExecuteTime(Schedule schedule)
        {
            // One step from the stored ExecuteTime with no comparison to now; a unit outside the
            // switch, or cron without an expression or later time, gives null. Example: unit Day
            // with interval 2 adds 48 hours.
            DateTime? nextTime = null;
            switch (schedule.ExecuteIntervalUnit)
            {
                case ExecuteIntervalUnit.Min:
                    nextTime = schedule.ExecuteTime.AddMinutes(schedule.ExecuteInterval);
                    break;
                case ExecuteIntervalUnit.Day:
                    nextTime = schedule.ExecuteTime.AddDays(schedule.ExecuteInterval);
                    break;
                case ExecuteIntervalUnit.Week:
                    nextTime = schedule.ExecuteTime.AddDays(schedule.ExecuteInterval * 7);
                    break;
                case ExecuteIntervalUnit.Month:
                    nextTime = schedule.ExecuteTime.AddMonths(schedule.ExecuteInterval);
                    break;
                case ExecuteIntervalUnit.Year:
                    nextTime = schedule.ExecuteTime.AddYears(schedule.ExecuteInterval);
                    break;
                case ExecuteIntervalUnit.Corn:
                    if (schedule.CronExpression != null)
                    {
                        var nextTimeOffset = schedule.CronExpression.GetNextValidTimeAfter(new DateTimeOffset(schedule.ExecuteTime));
                        if (nextTimeOffset != null)
                        {
                            nextTime = nextTimeOffset.Value.DateTime.ToLocalTime();
                        }
                    }
                    break;

            }
            return nextTime;
        }

        private void WriteMonitorLog(Schedule schedule, string trackCode, DateTime executeTime,
            RunResult result, DateTime start, DateTime end)
        {
            // Example: a run lasting 1.5 seconds is recorded as 1500ms.
            string info = string.Format("开始时间:{0} ,完成时间:{1} ,耗时:{2}ms", start, end, (end - start).TotalMilliseconds);
            WriteScheduleLog(ScheduleLogType.MonitorLog, schedule, trackCode, executeTime, start, end, result, info);
        }

        private void WriteBusinessLog(Schedule schedule, string trackCode, DateTime executeTime, DateTime dtBegin, DateTime dtEnd, RunResult result, string message)
        {
            WriteScheduleLog(ScheduleLogType.BusinessLog, schedule, trackCode, executeTime, dtBegin, dtEnd, result, message);
        }

        private void WriteDebugLog(Schedule schedule, string trackCode, DateTime executeTime, DateTime dtBegin, DateTime dtEnd, RunResult result, string message)
        {
            WriteScheduleLog(ScheduleLogType.DebugLog, schedule, trackCode, executeTime, dtBegin, dtEnd, result, message);
        }

        private void WriteErrorLog(Schedule schedule, string trackCode, DateTime executeTime, DateTime dtBegin, DateTime dtEnd, RunResult result, string message)
        {
            WriteScheduleLog(ScheduleLogType.ErrorLog, schedule, trackCode, executeTime, dtBegin, dtEnd, result, message);
        }

        private void WriteScheduleLog(ScheduleLogType type, Schedule schedule, string trackCode, DateTime executeTime,
            DateTime dtBegin, DateTime dtEnd, RunResult result, string message)
        {
            // Creator, data center and database fields come from schedule.Context rather than from
            // the ctx given to RunSchedule, so each schedule must carry its own context.
            ScheduleLogObject obj = new ScheduleLogObject { CreatorId = schedule.Context.UserId, CreatorName = schedule.Context.UserName, BeginTime = dtBegin, EndTime = dtEnd, Type = type, DataCenterName = schedule.Context.DataCenterName, DatabaseType = schedule.Context.DatabaseType.ToString(), DBId = schedule.Context.DBId, TaskId = schedule.ScheduleTypeId, TaskPlugIn = schedule.ScheduleClass, ScheduleId = schedule.ScheduleId, TrackCode = trackCode, ExecuteTime = executeTime, RunResult = result, Message = message };

            Kingdee.BOS.Log.LogManager.WriteScheduleLog(schedule.Context, obj);

        }

        public Dictionary<string, int> GetSchedulePreInfo(Context ctx, string[] scheduleIds)
        {
            ScheduleReader scheduleReader = new ScheduleReader();
            return scheduleReader.GetSchedulePreInfo(ctx, scheduleIds);
        }
        private string FormatNowTime()
        {
            // 24-hour time with milliseconds after a space, as year-month-day hour:minute:second
            // fff.
            return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss fff");
        }

        private string GetSiteInfo()
        {
            // Built once per instance from the machine name; a blank value, as before the first
            // call, triggers a rebuild.
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(_siteInfo))
            {
                var machineName = System.Environment.MachineName;
                _siteInfo = string.Format(ResManager.LoadKDString("调度服务器名:{0}", "002002030037966", SubSystemType.BASE), machineName);
            }
            return _siteInfo;
        }
        #endregion
    }
}
