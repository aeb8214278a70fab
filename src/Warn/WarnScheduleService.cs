/*
 * Adapts the generic scheduling service to warnings. It supplies the running, precisely executed
 * warn solutions as schedules and resets their statuses at startup. Status, timing and readiness
 * updates are passed on to WarnWriter and WarnScheduleHelper.
 */
using Kingdee.BOS.App.Core.ScheduleService;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Warn.Enums;
using System.Collections.Generic;

namespace Kingdee.BOS.App.Core.Warn
{
    public class WarnScheduleService : ScheduleService.ScheduleService
    {
        /// <summary>
        /// 初始化定时服务
        /// </summary>
        /// <param name="ctx"></param>
        public override void Initialize(Context ctx)
        {
            WarnWriter writer = new WarnWriter(ctx);
            //任务调度服务初始化前初始化预警初始化待确认状态
            writer.InitScheduleStatus();
        }

        /// <summary>
        /// 获取所有定时类
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        public override IList<Schedule> GetAllScheduleList(Context ctx)
        {
            // Only solutions with FRUN set, and in a status allowed for precise execution, are
            // handed to the scheduler.
            WarnReader reader = new WarnReader(ctx);
            //任务服务获取统一由本地执行的方案
            return reader.GetWarnScheduleList(true, WarnEnums.ExecuteType.Precisely);
        }

        /// <summary>
        /// 更新状态
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="schedule"></param>
        protected override void UpdateStatus(Context ctx, Schedule schedule)
        {
            WarnWriter writer = new WarnWriter(ctx);
            // 执行方式为“规定”时，任务调度中状态只有playing，running，pause
            schedule.Status = ScheduleStatus.Playing;
            writer.UpdateStatus(schedule);
        }

        /// <summary>
        /// 更新 下次执行时间
        /// </summary>
        /// <param name="schedule"></param>
        protected override void UpdateScheduleNextExecuteTime(Schedule schedule)
        {
            WarnScheduleHelper helper = new WarnScheduleHelper();
            helper.UpdateScheduleNextExecuteTime(schedule);
        }

        /// <summary>
        /// 更新执行时间
        /// </summary>
        /// <param name="schedule"></param>
        protected override void UpdateExecuteTime(Context ctx, Schedule schedule)
        {
            // The next time is computed before writing, so the writer receives the schedule with
            // ExecuteTime already advanced.
            UpdateScheduleNextExecuteTime(schedule);

            WarnWriter writer = new WarnWriter(ctx);
            writer.UpdateExecuteTime(schedule);
        }

        /// <summary>
        /// 检查定时下次执行时间是否为空闲
        /// 若空闲则更新为忙碌状态
        /// </summary>
        /// <param name="schedule"></param>
        protected override bool CheckScheduleIsReadyAndUpdateStatus(Context ctx, Schedule schedule)
        {
            WarnWriter writer = new WarnWriter(ctx);
            // The readiness check and the switch to busy are both handed to the writer in one
            // call, and its result is returned unchanged to the base service.
            return writer.CheckScheduleIsReadyAndUpdateStatus(schedule);
        }

    }
}
