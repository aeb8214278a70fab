/*
 * Result holder that TargetParser fills for one target calculation, with the success flag, a
 * localized message, timing and the parser's execute type.
 */
using Kingdee.BOS.Core.Target.Enums;
using System;

namespace Kingdee.BOS.App.Core.Target.Parser
{
    public class TargetParseRunResult
    {
        public bool IsSuccessful { get; set; }

        public string Message { get; set; }

        public string MessageCode { get; set; }

        public TargetParseTimeSpan TimeSpan { get; set; }

        public TargetEnums.ExecuteStatus ExecuteStatus { get; set; }

        public TargetEnums.ExecuteType ExecuteType { get; set; }
    }
}
