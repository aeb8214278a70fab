/*
 * Runs as a scheduled job that asks the business-flow tracker service to upgrade. Once that
 * reports success, the job closes its own schedule with a timestamped note and saves it.
 */
using Kingdee.BOS.App.Core.ScheduleService;
using Kingdee.BOS.BusinessEntity.BusinessFlow;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Resource;
using System;
using System.ComponentModel;

namespace Kingdee.BOS.App.Core.BusinessFlow.BFSchedule
{
	[Description("历史反写快照升级")]
	public class HisWBSnapUpgrateSchedule : IScheduleService
	{
		public void Run(Context ctx, Schedule schedule)
		{
			if (new BusinessFlowTrackerDbService<Id>().UpgrateSheet(ctx))
			{
				schedule.Status = ScheduleStatus.Closed;
				schedule.Notes = string.Format(ResManager.LoadKDString("升级完成，自动停止执行计划，时间：{0}", "00215132030037890", SubSystemType.BOS, new object[0]), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss fff"));
				// Persists the closed status and note; a false result leaves the schedule
				// untouched.
				new ScheduleWriter().UpdateExecuteTime(ctx, schedule);
			}
		}
	}
}
