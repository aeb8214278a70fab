// Stand-in for the platform's Kingdee.BOS.Core.ScheduleExecuteStatus: the outcome of one run of a job, as logged.
namespace Kingdee.BOS.Core
{
    public enum ScheduleExecuteStatus
    {
        Success = 0,
        Error = 1
    }
}
