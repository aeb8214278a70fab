/*
 * Scheduled job that, on each run, creates a BFHisDataRepository for the supplied context and
 * calls its BackUpWriteBackSnap method, holding no state between runs.
 */
using System.ComponentModel;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Util;
using Kingdee.BOS.App.Core.BusinessFlow.Repositories;

namespace Kingdee.BOS.App.Core.BusinessFlow
{
    /// <summary>
    /// 归档反写记录的执行计划
    /// </summary>
    [Description("归档反写记录的执行计划")]
    public class WBRecordSchedule : IScheduleService
    {
        /// <summary>
        /// 实现接口Run
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="schedule">计划任务</param>
        public void Run(Context ctx, Schedule schedule)
        {
            // A fresh repository is built per run, so each call works against the context the
            // scheduler passes in.
            BFHisDataRepository _BFHisDataRepository = new BFHisDataRepository(ctx);
            _BFHisDataRepository.BackUpWriteBackSnap();
        }
    }
}
