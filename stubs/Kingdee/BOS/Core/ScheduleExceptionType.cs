// Stand-in for the platform's Kingdee.BOS.Core.ScheduleExceptionType: why the host ended a job's run.
namespace Kingdee.BOS.Core
{
    public enum ScheduleExceptionType
    {
        None = 0,
        ExecTerminateCauseByFAutoRecovery = 1
    }
}
