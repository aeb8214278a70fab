/*
 * Scheduled-job entry point that creates a TrialSyncTask for the job's context and runs
 * SyncTrialInfo, logging before and after.
 */
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Log;

namespace Kingdee.BOS.App.Core.Trial
{
    public class TrialScheduleService : IScheduleService
    {
        public void Run(BOS.Context ctx, BOS.Core.Schedule schedule)
        {
            Logger.Debug("TRI", "TrialScheduleService service run begin");
            TrialSyncTask sc = new TrialSyncTask(ctx);
            sc.SyncTrialInfo();
            Logger.Debug("TRI", "TrialScheduleService service run end");
        }

    }
}
