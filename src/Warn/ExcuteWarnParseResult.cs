/*
 * Holds the outcome of parsing one monitoring-scheme run: a message, an execution status and a
 * timing object, all settable after construction.
 */
#region Using Directives

using System;
using Kingdee.BOS.Core.Warn.Enums;

#endregion

namespace Kingdee.BOS.App.Core.Warn
{
    /// <summary>
    /// 解析监控方案执行的结果类
    /// </summary>
    public class ExcuteWarnParseResult
    {
        /// <summary>
        /// 消息
        /// </summary>
        public string Message { get; set; }
        /// <summary>
        /// 监控方案执行状态
        /// </summary>
        public WarnEnums.ExecuteStatus ExecuteStatus { get; set; }
        /// <summary>
        /// 监控执行的时间对象
        /// </summary>
        public WarnScheduleExecuteTimeSpan TimeSpan { get; set; }
        /// <summary>
        /// 构造函数
        /// </summary>
        public ExcuteWarnParseResult(WarnEnums.ExecuteStatus executeStatus)
        {
            this.ExecuteStatus = executeStatus;
            // The status constructor always creates a fresh timing object, so callers can read
            // TimeSpan without a null check.
            this.TimeSpan = new WarnScheduleExecuteTimeSpan();
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public ExcuteWarnParseResult()
        {
            // Sets the enum's default value; TimeSpan is left null on this path and must be
            // assigned before use.
            this.ExecuteStatus = default(WarnEnums.ExecuteStatus);
        }
    }
}
