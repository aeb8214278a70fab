// Stand-in for the platform's Kingdee.BOS.Core.Warn.WarnSchedule: the scheduled job of one alert plan.
using System;
using Kingdee.BOS.Core.Warn.Enums;
using Kingdee.BOS.Core.Warn.Time;

namespace Kingdee.BOS.Core.Warn
{
    public class WarnSchedule : Schedule
    {
        public WarnSchedule()
        {
        }

        public WarnSchedule(Schedule schedule)
        {
            if (schedule == null)
            {
                return;
            }
            this.ScheduleId = schedule.ScheduleId;
            this.ScheduleTypeId = schedule.ScheduleTypeId;
            this.Name = schedule.Name;
            this.Description = schedule.Description;
            this.ScheduleClass = schedule.ScheduleClass;
            this.Parameters = schedule.Parameters;
            this.ParameterFormId = schedule.ParameterFormId;
            this.MinExecuteInterval = schedule.MinExecuteInterval;
            this.ExecuteInterval = schedule.ExecuteInterval;
            this.ExecuteIntervalUnit = schedule.ExecuteIntervalUnit;
            this.ExecuteTime = schedule.ExecuteTime;
            this.BeginTime = schedule.BeginTime;
            this.EndTime = schedule.EndTime;
            this.Cron = schedule.Cron;
            this.IsAsyncJob = schedule.IsAsyncJob;
            this.Status = schedule.Status;
            this.Notes = schedule.Notes;
            this.Context = schedule.Context;
            this.MsgConfigs = schedule.MsgConfigs;
        }

        public string WarnId { get; set; }

        public string WarnName { get; set; }

        public string WarnBillNo { get; set; }

        public string WarnObject { get; set; }

        public string WarnCycleId { get; set; }

        public string WCPKId { get; set; }

        public string WARNMSGID { get; set; }

        public WarnEnums.WarnLevel Level { get; set; }

        public bool IsRun { get; set; }

        public DateTime WarnCycleExecuteTime { get; set; }

        public DateTime DateTimeNow { get; set; }

        public bool IsExecuteOneTime { get; set; }

        public DateTime IntervalTime { get; set; }

        public DateTime BeginTimeByDay { get; set; }

        public DateTime EndTimeByDay { get; set; }

        public WarnScheduleTime WarnScheduleTime { get; set; }
    }
}
