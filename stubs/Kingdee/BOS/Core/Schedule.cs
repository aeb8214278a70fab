// Stand-in for the platform's Kingdee.BOS.Core.Schedule: a scheduled job, as kept in T_BAS_SCHEDULEINFO.
using System;
using System.Collections.Generic;
using Quartz;

namespace Kingdee.BOS.Core
{
    public class Schedule
    {
        public string ScheduleId { get; set; }

        public string ScheduleTypeId { get; set; }

        public LocaleValue Name { get; set; }

        public LocaleValue Description { get; set; }

        public string ScheduleClass { get; set; }

        public string Parameters { get; set; }

        public string ParameterFormId { get; set; }

        public int MinExecuteInterval { get; set; }

        public int ExecuteInterval { get; set; }

        public ExecuteIntervalUnit ExecuteIntervalUnit { get; set; }

        public DateTime ExecuteTime { get; set; }

        public DateTime BeginTime { get; set; }

        public DateTime EndTime { get; set; }

        public string Cron { get; set; }

        // The cron text parsed; null when there is none or it is not a valid expression.
        public CronExpression CronExpression
        {
            get
            {
                if (string.IsNullOrWhiteSpace(this.Cron) || !CronExpression.IsValidExpression(this.Cron))
                {
                    return null;
                }
                return new CronExpression(this.Cron);
            }
        }

        public bool IsAsyncJob { get; set; }

        public bool FISAutoExecute { get; set; }

        public int FAutoRecoveryTime { get; set; }

        public ScheduleStatus Status { get; set; }

        public ScheduleExceptionType ExceptionType { get; set; }

        public string Notes { get; set; }

        public int Progress { get; set; }

        public bool IsDebug { get; set; }

        public Context Context { get; set; }

        public List<ScheduleMsgConfig> MsgConfigs { get; set; }
    }
}
