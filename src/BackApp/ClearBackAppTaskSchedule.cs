/*
 * Clears stale background-queue and print data on a schedule. Run reads the system date once from
 * TimeService and hands that same timestamp to four cleanup steps in turn, so every step measures
 * age against one reference point. The steps share no state and do not depend on each other's
 * results.
 */
using System;
using Kingdee.BOS.App.Core.Printing;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;

namespace Kingdee.BOS.App.Core.BackApp
{
    /// <summary>
    /// 后台队列任务清理计划任务
    /// </summary>
    public  class ClearBackAppTaskSchedule : IScheduleService
    {
        public void Run(Context ctx, Schedule schedule)
        {
            var timeService = new TimeService();
            var curDate = timeService.GetSystemDateTime(ctx);
            ClearBackAppTask(ctx, curDate);
            ClearMoveRptNotePrintPageData(ctx, curDate);
            ClearNormalNotePrintPageData(ctx, curDate);
            ClearPrintCrossTaskByDateTime(ctx, curDate);
        }

        /// <summary>
        /// 清理后台队列任务数据
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="curDate"></param>
        private void ClearBackAppTask(Context ctx, DateTime curDate)
        {
            // 清理三天前的数据
            var compareDate = curDate.AddDays(-3);
            // Removes tasks created more than three days before curDate, plus any task with no
            // creation date; e.g. curDate at noon on the 10th gives a cutoff of noon on the 7th.
            const string strSql = "DELETE FROM T_BOS_BACKAPPTASK WHERE FCREATEDATE< @FCREATEDATE OR FCREATEDATE IS NULL";
            var compareParam = new SqlParam("@FCREATEDATE", KDDbType.DateTime, compareDate);
            DBUtils.Execute(ctx, strSql, compareParam);
        }

        /// <summary>
        /// 清理动态报表
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="curDate"></param>
        private void ClearMoveRptNotePrintPageData(Context ctx, DateTime curDate)
        {
            var repository = new MoveRptPrintBookRepository(ctx);
            repository.ClearExpiredPage(curDate);
        }


        private void ClearNormalNotePrintPageData(Context ctx, DateTime curDate)
        {
            var repository = new NotePagePersistentRepository(ctx);
            repository.ClearNormalPage(curDate);
        }

        /// <summary>
        /// 清理超一天的跨服务器打印任务
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="curDate"></param>
        private void ClearPrintCrossTaskByDateTime(Context ctx, DateTime curDate)
        {
            // 清理一天前的数据
            var compareDate=curDate.AddDays(-1);
            // ClearNormalPage receives curDate itself, but this call receives a cutoff that has
            // already been moved back one day.
            var repository = new NotePagePersistentRepository(ctx);
            repository.ClearPrintCrossTaskByDateTime(compareDate);
        }
    }
}
