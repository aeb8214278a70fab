/*
 * Scheduled entry point for warn history clean-up: it logs the schedule id through the clean-up
 * task's switchable debug logger, then hands the context to the warn service's data clear task.
 */
using Kingdee.BOS.Contracts;
using System.Threading.Tasks;

namespace Kingdee.BOS.App.Core.Warn.Task
{
    /// <summary>
    /// 预警历史数据清理的定时任务服务
    /// </summary>
    public class WarnHisDataClearScheduleService : IScheduleService
    {
        public void Run(Context ctx, Kingdee.BOS.Core.Schedule schedule)
        {
            WarnHistoryDataClearTask.WriteDebug("the warn history data schedule servcie run.id:{0}",schedule.ScheduleId);
            var warnService = ServiceFactory.GetService<IWarnService>(ctx);
            warnService.ExecuteDataClearTask(ctx);
        }
    }
}
