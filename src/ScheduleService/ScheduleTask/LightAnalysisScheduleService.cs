/*
 * Scheduled task that sends the schedule's parameters to the Qing data service's theme task
 * endpoint and logs the returned message when the call reports failure.
 */
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Log;

namespace Kingdee.BOS.App.Core.ScheduleService.ScheduleTask
{
    public class LightAnalysisScheduleService : IScheduleService
    {
        public void Run(Context ctx, Schedule schedule)
        {
            var ret = new CommonDataService().GetEntryDataAsyn(ctx, schedule.Parameters, DataServiceType.Qing, "/bos/qing/theme/task.do");
            // An unsuccessful result is only logged at info level, and Run returns normally
            // without throwing for it.
            if (!ret.Successful)
            {
                Logger.Info("LightAnalysisScheduleService", "LightAnalysisScheduleService" + ret.Message);
            }
        }
    }
}
