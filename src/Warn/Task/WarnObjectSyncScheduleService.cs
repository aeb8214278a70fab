/*
 * Scheduled entry point that resolves the warn service for the context and runs its warn object
 * sync task, without logging of its own.
 */
using Kingdee.BOS.Contracts;
using System.Threading.Tasks;

namespace Kingdee.BOS.App.Core.Warn.Task
{
    public class WarnObjectSyncScheduleService : IScheduleService
    {
        public void Run(Context ctx, Kingdee.BOS.Core.Schedule schedule)
        {
            var warnService = ServiceFactory.GetService<IWarnService>(ctx);
            warnService.ExecuteWarnObjectSyncTask(ctx);
        }
    }
}
