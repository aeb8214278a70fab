// Stand-in for the platform's Kingdee.BOS.Core.ScheduleStatus: the state of a scheduled job, as stored in its FSTATUS column.
// Names that mean one state share its number: 0 waiting, 1 stopped, 2 running or claimed, 3 failed, 4 succeeded.
namespace Kingdee.BOS.Core
{
    public enum ScheduleStatus
    {
        Ready = 0,
        New = 0,
        TASK = 0,
        None = 0,
        Playing = 0,
        Stop = 1,
        UnRunning = 1,
        Closed = 1,
        Execute = 2,
        Run = 2,
        RUNNING = 2,
        Exception = 3,
        Error = 3,
        Fault = 3,
        STOPPED = 3,
        Succeed = 4
    }
}
