/*
 * Drives indicator calculation for both the scheduled job and manual runs. Run loads every enabled
 * task in a schedulable status and claims each one through the writer's ready check. It then
 * executes the task with TargetParser and, on success, resets its status and moves its execute
 * time forward before recording the outcome. ManualRunSchedule follows the same steps without the
 * claim. Each helper creates a fresh reader or writer on the given context, so the service keeps
 * no state between calls.
 */
using Kingdee.BOS.App.Core.Target.Parser;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.Target.Enums;
using Kingdee.BOS.Core.Target;
using System;
using System.Collections.Generic;
using Kingdee.BOS.Log;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core.Target
{
    /// <summary>
    /// 指标计算任务服务
    /// </summary>
    public class TargetScheduleService: IScheduleService
    {
       
        /// <summary>
        /// 执行指标计算Job
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="schedule"></param>
        public void Run(Context ctx, BOS.Core.Schedule schedule)
        {
            //查询所有符合执行条件的任务
            List<TargetSchedule> allScheduleList = GetAllScheduleList(ctx);

            // The list is a snapshot, but the ready check re-reads each task. Tasks changed or
            // claimed elsewhere since the query are therefore skipped.
            foreach (var targetSche in allScheduleList)
            {
                //满足执行条件
                if (this.CheckScheduleIsReadyAndUpdateStatus(ctx, targetSche))
                {
                    //调用指标Parser执行
                    TargetParser parser = new TargetParser(ctx);
                    // The execute type tells the parser that this run came from the scheduler;
                    // ManualRunSchedule passes Driver instead.
                    parser.SetWarnExecuteType(TargetEnums.ExecuteType.Schedule);
                    TargetParseRunResult executeResult = parser.ParseExecute(targetSche);

                    //成功
                    if (executeResult.IsSuccessful)
                    {
                        //更新计划任务的执行状态
                        this.Initialize(ctx, targetSche);
                        // Status is reset before the next execute time is written. When the parse
                        // fails, neither call is made, so the task keeps the status set by the
                        // claim and its old execute time.
                        this.UpdateExecuteTime(ctx, targetSche);
                    }
                    //记录指标计算结果
                    RecordTargetParseResult(ctx, targetSche,executeResult);
                }
            }
        }
        /// <summary>
        /// 手动执行指标计算
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="targetSche"></param>
        public TargetParseRunResult ManualRunSchedule(Context ctx, TargetSchedule targetSche)
        {
            // Manual runs skip the readiness and time-window check entirely. They execute
            // regardless of the task's status, enabled flag or schedule.
            TargetParser parser = new TargetParser(ctx);
            //手动执行
            parser.SetWarnExecuteType(TargetEnums.ExecuteType.Driver);
            //执行指标计算
            TargetParseRunResult executeResult = parser.ParseExecute(targetSche);
            //成功
            if(executeResult.IsSuccessful)
            {
                this.Initialize(ctx, targetSche);
                this.UpdateExecuteTime(ctx, targetSche);
            }

            // The outcome is recorded for failures as well as successes, and the parser result is
            // returned to the caller as is.
            RecordTargetParseResult(ctx, targetSche, executeResult);
            return executeResult;
        }

        /// <summary>
        /// 指标计算任务初始化
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="targetSche"></param>
        public void Initialize(Context ctx, TargetSchedule targetSche)
        {
            //状态更新指标计算任务初始化未执行状态
            TargetScheduleWriter writer = new TargetScheduleWriter(ctx);
            // Writes status 0 whatever the current status is; the writer logs and swallows any
            // database error.
            writer.InitScheduleStatus(targetSche);
        }

        /// <summary>
        /// 获取启用的指标计算任务列表
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        public List<TargetSchedule> GetAllScheduleList(Context ctx)
        {
            // Passing no target ids returns every enabled setting in the Prepare or Queue status.
            TargetScheduleReader reader = new TargetScheduleReader(ctx);
            //获取定时任务为执行的
            return reader.GetTargetScheduleList(true, TargetEnums.ExecuteType.Schedule);
        }

        /// <summary>
        /// 判断指标计算任务是否达到执行时间
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="schedule"></param>
        /// <returns></returns>
        public bool CheckScheduleIsReadyAndUpdateStatus(Context ctx, TargetSchedule schedule)
        {
            TargetScheduleWriter writer = new TargetScheduleWriter(ctx);
            // True only when this call itself moved the task into status 2. The passed object is
            // used only for its TargetId.
            return writer.CheckScheduleIsReadyAndUpdateStatus(schedule);
        }


        /// <summary>
        /// 更新指标计算任务 下次执行时间
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="targetSche"></param>
        public void UpdateExecuteTime(Context ctx, TargetSchedule targetSche)
        {
            TargetScheduleWriter writer = new TargetScheduleWriter(ctx);
            writer.UpdateExecuteTime(targetSche);
        }

        /// <summary>
        /// 记录指标计算情况
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="targetSche"></param>
        /// <param name="parseExeResult"></param>
        public void RecordTargetParseResult(Context ctx, TargetSchedule targetSche, TargetParseRunResult parseExeResult)
        {
            // Saving the execution record is wrapped so that a failure is only logged. It never
            // stops Run's loop or the manual run's return.
            try
            { 
                TargetExecuteResult targetExeResult = new TargetExecuteResult();

                targetExeResult.TargetId = targetSche.TargetId;
                targetExeResult.TargetNumber = targetSche.TargetNumber;
                // The name is stored as a localized value under the current user's locale.
                targetExeResult.TargetName = new LocaleValue(targetSche.TargetName, ctx.UserLocale.LCID);
                targetExeResult.TargetType = targetSche.TargetType;
                targetExeResult.DataSourceId = targetSche.DataSourceId;

                targetExeResult.ExecuteStartTime = parseExeResult.TimeSpan.BeginTime;
                targetExeResult.ExecuteEndTime = parseExeResult.TimeSpan.EndTime;
                targetExeResult.TimeConsuming = parseExeResult.TimeSpan.LastTimeSpan.ToString();
                targetExeResult.TargetCalMethor = targetSche.CalMethor;

                targetExeResult.ExecuteType = parseExeResult.ExecuteType;
                targetExeResult.ExecuteStatus = parseExeResult.ExecuteStatus;

                targetExeResult.ExecuteInfo = parseExeResult.Message;

                TargetExcutionSaveService saveService = new TargetExcutionSaveService(ctx);
                saveService.Save(targetExeResult);
            }
            catch (Exception ex)
            {
                Logger.Error("BAS", string.Format("记录指标计算情况异常，指标ID：'{0}' 指标编码：'{1}'", targetSche.TargetId, targetSche.TargetNumber), ex);
            }
        }
    }
}
