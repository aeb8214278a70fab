/*
 * Runs as a scheduled job: each run creates a history-data repository for the given context and
 * asks it to back up business flow instances. The schedule argument is never read.
 */
using Kingdee.BOS.App.Core.BusinessFlow.Repositories;
using Kingdee.BOS.Contracts;
using System.ComponentModel;

namespace Kingdee.BOS.App.Core.BusinessFlow
{
    /// <summary>
    /// 自动备份业务流程实例的执行计划
    /// </summary>
    [Description("自动备份业务流程实例的执行计划")]
    public class AutoBackupSchedule: IScheduleService
    {
        public void Run(Kingdee.BOS.Context ctx, Kingdee.BOS.Core.Schedule schedule)
        {
            BFHisDataRepository repository = new BFHisDataRepository(ctx);
            repository.BackUpBFInstance();
        }
    }
}
