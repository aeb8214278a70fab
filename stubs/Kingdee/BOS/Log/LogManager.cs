// Stand-in for the platform's Kingdee.BOS.Log.LogManager: writes schedule log entries as plain lines through Logger.
using Kingdee.BOS.LogPlatform;

namespace Kingdee.BOS.Log
{
    public static class LogManager
    {
        public static void WriteScheduleLog(Context ctx, ScheduleLogObject log)
        {
            string line = string.Format("{0} schedule={1} task={2} plugin={3} track={4} db={5} user={6} begin={7:yyyy-MM-dd HH:mm:ss} end={8:yyyy-MM-dd HH:mm:ss} result={9} {10}",
                log.Type, log.ScheduleId, log.TaskId, log.TaskPlugIn, log.TrackCode, log.DBId, log.CreatorName, log.BeginTime, log.EndTime, log.RunResult, log.Message);
            if (log.Type == ScheduleLogType.ErrorLog || log.RunResult == RunResult.Error)
            {
                Logger.Error("Schedule", line, null);
            }
            else
            {
                Logger.Info("Schedule", line);
            }
        }
    }
}
