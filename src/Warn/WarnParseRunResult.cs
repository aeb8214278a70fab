/*
 * Holds the result of one warning parse run on top of WarnRunResult, adding an execution time
 * span, a localized message and a localized warning name. The parameterless constructor sets the
 * status to Success.
 */
using System;
using Kingdee.BOS.Core.Warn;
using Kingdee.BOS.Core.Warn.Enums;

namespace Kingdee.BOS.App.Core.Warn
{
    public class WarnParseRunResult : WarnRunResult
    {
        public WarnScheduleExecuteTimeSpan TimeSpan { get; set; }

        public LocaleValue Message_L { get; set; }

        public LocaleValue WarnName { get; set; }

        /// <summary>
        /// Only TimeSpan and Message_L are created here; WarnName stays null until a caller assigns
        /// it.
        /// </summary>
        public WarnParseRunResult(WarnEnums.ExecuteStatus executeStatus):base()
        {
            this.ExecuteStatus = executeStatus;
            this.TimeSpan = new WarnScheduleExecuteTimeSpan();
            this.Message_L = new LocaleValue();
        }

        public WarnParseRunResult():this(WarnEnums.ExecuteStatus.Success)
        {
            
        }

    }
}
