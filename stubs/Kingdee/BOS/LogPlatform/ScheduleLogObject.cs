// Stand-in for the platform's Kingdee.BOS.LogPlatform.ScheduleLogObject: one entry of the schedule log.
using System;

namespace Kingdee.BOS.LogPlatform
{
    public class ScheduleLogObject
    {
        public long CreatorId { get; set; }

        public string CreatorName { get; set; }

        public DateTime BeginTime { get; set; }

        public DateTime EndTime { get; set; }

        public ScheduleLogType Type { get; set; }

        public string DataCenterName { get; set; }

        public string DatabaseType { get; set; }

        public string DBId { get; set; }

        public string TaskId { get; set; }

        public string TaskPlugIn { get; set; }

        public string ScheduleId { get; set; }

        public string TrackCode { get; set; }

        public DateTime ExecuteTime { get; set; }

        public RunResult RunResult { get; set; }

        public string Message { get; set; }
    }
}
