// Stand-in for the platform's Kingdee.BOS.Core.BusinessFlow.PlugIn.Args.WriteBackValuePrecisionEventArgs: lets plug-ins turn off the rounding of a rule's write-back values.
using System;

namespace Kingdee.BOS.Core.BusinessFlow.PlugIn.Args
{
    public class WriteBackValuePrecisionEventArgs : EventArgs
    {
        public string RuleId { get; set; }

        public bool Cancel { get; set; }
    }
}
