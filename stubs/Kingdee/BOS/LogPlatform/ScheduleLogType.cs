// Stand-in for the platform's Kingdee.BOS.LogPlatform.ScheduleLogType: the kinds of schedule log entries.
namespace Kingdee.BOS.LogPlatform
{
    public enum ScheduleLogType
    {
        BusinessLog,
        DebugLog,
        ErrorLog,
        MonitorLog
    }
}
