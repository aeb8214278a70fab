// Stand-in for the platform's Kingdee.BOS.Core.ScheduleMsgConfig: who gets which messages of a job type.
namespace Kingdee.BOS.Core
{
    public class ScheduleMsgConfig
    {
        public string ScheduleTypeId { get; set; }

        public string MsgReceiver { get; set; }

        public string MsgTypes { get; set; }
    }
}
