// Stand-in for the platform's Kingdee.BOS.Core.Warn.WarnRunResult: the outcome of one alert plan run.
using System.Collections.Generic;
using Kingdee.BOS.Core.Warn.Enums;

namespace Kingdee.BOS.Core.Warn
{
    public class WarnRunResult
    {
        public WarnRunResult()
        {
            this.MessageParameters = new Dictionary<string, string>();
        }

        public bool IsSuccessful { get; set; }

        public WarnEnums.ExecuteStatus ExecuteStatus { get; set; }

        public WarnEnums.ExecuteType ExecuteType { get; set; }

        public string Message { get; set; }

        public string MessageCode { get; set; }

        public Dictionary<string, string> MessageParameters { get; set; }
    }
}
