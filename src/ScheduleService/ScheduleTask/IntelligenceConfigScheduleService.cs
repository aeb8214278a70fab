/*
 * Schedule task that, on each run, has IntelligenceDataService update cloud information for the
 * context; the schedule's own parameters are not used.
 */
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.App.Core.ScheduleService.ScheduleTask
{
    /// <summary>
    /// IntelligenceConfigScheduleService
    /// </summary>
    public class IntelligenceConfigScheduleService: IScheduleService
    {
        #region Run
        /// <summary>
        /// IntelligenceConfigScheduleService
        /// </summary>
        /// <param name="ctx">Context</param>
        /// <param name="schedule">Schedule</param>
        public void Run(Context ctx, Schedule schedule)
        {
            new IntelligenceDataService().UpdateCloudInfo(ctx);
        }
        #endregion
    }
}
