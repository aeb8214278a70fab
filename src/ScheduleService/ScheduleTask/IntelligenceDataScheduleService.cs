/*
 * Schedule task that passes the schedule's Parameters to the registered IIntelligenceDataService
 * to fetch entry data. A failed result is only logged at info level and is neither thrown nor
 * retried.
 */
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Log;

namespace Kingdee.BOS.App.Core.ScheduleService.ScheduleTask
{
    /// <summary>
    /// IntelligenceDataScheduleService
    /// </summary>
    public class IntelligenceDataScheduleService: IScheduleService
    {
        #region Run
        /// <summary>
        /// IntelligenceDataScheduleService
        /// </summary>
        /// <param name="ctx">Context</param>
        /// <param name="schedule">Schedule</param>
        public void Run(Context ctx, Schedule schedule)
        {
            ResultInfo result = ServiceHelper.GetService<IIntelligenceDataService>()
                .GetEntryDataAsyn(ctx, schedule.Parameters);
            if (!result.Successful)
            {
                // The result message is appended directly to the tag text, with no separator.
                Logger.Info("IntelligenceDataSchedule", "IntelligenceDataSchedule" + result.Message);
            }
        }
        #endregion
    }
}
