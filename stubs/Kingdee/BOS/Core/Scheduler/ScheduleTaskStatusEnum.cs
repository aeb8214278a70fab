// Stand-in for the platform's Kingdee.BOS.Core.Scheduler.ScheduleTaskStatusEnum: the states of a background task (t_bos_printtask.fstatus; 3 is a failure).
namespace Kingdee.BOS.Core.Scheduler
{
    public enum ScheduleTaskStatusEnum
    {
        Waiting = 0,
        Running = 1,
        Done = 2,
        Failure = 3
    }
}
