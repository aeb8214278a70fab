/*
 * Advances a schedule's ExecuteTime to its next run, following the warn cycle's interval unit.
 * UpdateScheduleNextExecuteTime chooses the rule. For daily cycles it uses GetNextExecuteTime to
 * step forward whole days past the DateTimeNow date.
 */
using Kingdee.BOS.App.Core.ScheduleService;
using Kingdee.BOS.App.Core.Warn;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Warn;
using Kingdee.BOS.Core.Warn.Time;
using Kingdee.BOS.Util;
using System;

namespace Kingdee.BOS.App.Core.Warn
{
    public class WarnScheduleHelper
    {
        public void UpdateScheduleNextExecuteTime(Schedule schedule)
        {
            WarnSchedule warnSchedule;
            // A plain Schedule is wrapped so its warn settings can be read, but the new time is
            // still written to the schedule that was passed in.
            if (schedule is WarnSchedule)
            {
                warnSchedule = schedule as WarnSchedule;
            }
            else
            {
                warnSchedule = new WarnSchedule(schedule);
            }
            switch (warnSchedule.ExecuteIntervalUnit)
            {
                case ExecuteIntervalUnit.Daily://执行方式为天
                    /*因存在天执行一次和天内执行多次的情况
                     * 存在天执行一次时不加时分秒
                     * 天内执行多次加时分秒*/
                    DateTime dtDaily = schedule.ExecuteTime;
                    // A once-per-day cycle moves the current execution time forward by whole days.
                    if (warnSchedule.IsExecuteOneTime)
                    {
                        //执行时间加上对应天数
                        schedule.ExecuteTime = GetNextExecuteTime(schedule, schedule.ExecuteTime);
                    }
                    else
                    {
                        // Repetition within a day adds the time of day of IntervalTime as a span,
                        // so an interval value of 01:30:00 moves 09:00 to 10:30.
                        TimeSpan tsIntervalTime = new TimeSpan(warnSchedule.IntervalTime.Hour, warnSchedule.IntervalTime.Minute, warnSchedule.IntervalTime.Second);
                        dtDaily = dtDaily.Add(tsIntervalTime);//+执行间隔时间
                        schedule.ExecuteTime = dtDaily;
                        // Once the stepped time passes the day's end time, the next run restarts
                        // at the begin time on a later day.
                        if (dtDaily > warnSchedule.EndTimeByDay)
                        {
                            //超出结束时间 执行时间加上对应天数,起始时间为设定值
                            schedule.ExecuteTime = GetNextExecuteTime(schedule, warnSchedule.BeginTimeByDay);
                        }
                    }
                    break;
                case ExecuteIntervalUnit.Weekly://执行方式为星期
                case ExecuteIntervalUnit.Monthly://执行方式为月
                    //根据预警周期令牌实现正确的时间
                    schedule.ExecuteTime = warnSchedule.WarnScheduleTime.GetNextDateTime(warnSchedule.WarnCycleExecuteTime, DateTime.Now, false);
                    break;
            }
        }

        /// <summary>
        /// 获取下次执行时间（每执行一次加上对应离执行时间跨度）
        /// </summary>
        /// <param name="schedule"></param>
        /// <param name="executeTime"></param>
        /// <returns></returns>
        private DateTime GetNextExecuteTime(Schedule schedule, DateTime executeTime)
        {
            // A plain Schedule is wrapped so that DateTimeNow can be read in the loop.
            WarnSchedule warnSchedule = schedule as WarnSchedule ?? new WarnSchedule(schedule);
            DateTime dtNext = executeTime;
            do
            {
                // The loop adds at least one interval and stops at the first date after the
                // DateTimeNow date, keeping the time of day. With interval 2, a start on day D and
                // now on day D+3, it steps to D+2 and then D+4.
                dtNext = dtNext.AddDays(schedule.ExecuteInterval);
            } while (dtNext.Date <= warnSchedule.DateTimeNow.Date);
            return dtNext;
        }
    }
}
