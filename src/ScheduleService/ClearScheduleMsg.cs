/*
 * Runs as a scheduled job that deletes schedule messages older than 30 days, then also calls
 * BFHisDataRepository.ClearWBLog for the current context.
 */
using Kingdee.BOS.App.Core.BusinessFlow.Repositories;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;

namespace Kingdee.BOS.App.Core.ScheduleService
{
    /// <summary>
    /// 日程服务中的配置清理服务
    /// </summary>
    public class ClearScheduleMsg : IScheduleService
    {
        public void Run(Context ctx, Schedule schedule)
        {
            ScheduleMsgDal msgDal = new ScheduleMsgDal();
            msgDal.AutoClearSchduelMsg(ctx);
            //顺便清理工作流的无效日志记录
            BFHisDataRepository record = new BFHisDataRepository(ctx);
            record.ClearWBLog();

        }
    }
}
