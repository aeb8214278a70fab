/*
 * Runs the scheduled index rebuild for a context once the schedule may run, by handing it to
 * DBIndexRebuild.Do. On non-Oracle databases every run is allowed. On Oracle the schedule's
 * Parameters must be JSON whose OracleVaildStatus value equals "true" regardless of case.
 * IndexRebuildLog is a log configuration with source BackJob at Warn level.
 */
using System;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Log;
using Kingdee.BOS.Util;
using Kingdee.BOS.App.Data;

namespace Kingdee.BOS.App.Core.DataBase.IndexRebuild
{
    /// <summary>
    /// 定时重建索引
    /// </summary>
    public class IndexScheduleService : IScheduleService
    {
        public void Run(Context ctx, Kingdee.BOS.Core.Schedule schedule)
        {
            // A null context skips the run without any log entry.
            if (ctx != null)
            {
                bool isVaildStatus = IsVaild(ctx, schedule);
                if (isVaildStatus == true)
                {
                    DBIndexRebuild newReindex = new DBIndexRebuild();
                    newReindex.Do(ctx);
                }
            }
        }
        public bool IsVaild(Context ctx, Kingdee.BOS.Core.Schedule schedule)
        {
            bool isVaild = true;
            if (ctx.DatabaseType == DatabaseType.Oracle || ctx.DatabaseType == DatabaseType.ORACLE18C || ctx.DatabaseType == DatabaseType.ORACLE12C)
            {
                isVaild = false;
                string parameters = schedule.Parameters;
                if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(parameters))
                {
                    JSONObject OracleStatus = null;
                    try
                    {
                        // A parse failure is only logged; OracleStatus stays null and the run is
                        // refused. Example: {"OracleVaildStatus":"TRUE"} allows it, while empty or
                        // missing parameters do not.
                        OracleStatus = JSONObject.Parse(parameters);
                    }
                    catch (Exception ex)
                    {
                        Kingdee.BOS.Log.Logger.Info("BAS", string.Format("index schedule service parameter convert to json is error.Parameters:{0},message:{1}", parameters, ex.Message));
                    }
                    if (OracleStatus != null && OracleStatus.ContainsKey("OracleVaildStatus") && StringUtils.EqualsIgnoreCase("true", OracleStatus["OracleVaildStatus"] as string))
                    {
                        isVaild = true;
                    }
                }
            }
            return isVaild;
        }
    }

    /// <summary>
    /// IndexRebuild Log
    /// </summary>
    public class IndexRebuildLog : ILogConfig
    {
        public string ImplementClass
        {
            get { return string.Empty; }
        }

        public LogLevel LogLevel
        {
            get { return LogLevel.Warn; }
        }

        public string Source
        {
            get { return "BackJob"; }
        }
    }
}
