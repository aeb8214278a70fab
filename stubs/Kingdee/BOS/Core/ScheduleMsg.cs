// Stand-in for the platform's Kingdee.BOS.Core.ScheduleMsg: one message about a job run.
using System;

namespace Kingdee.BOS.Core
{
    public class ScheduleMsg
    {
        public string ScheduleMsgId { get; set; }

        public string ScheduleTypeId { get; set; }

        public string ScheduelName { get; set; }

        public int MsgType { get; set; }

        public DateTime HappenTime { get; set; }

        public string MsgDetail { get; set; }
    }
}
