// Stand-in for the platform's Kingdee.BOS.Core.BusinessFlow.PlugIn.Args.BeforeTrackBusinessFlowEventArgs: lets plug-ins cancel the business-flow tracking of an operation.
using System;

namespace Kingdee.BOS.Core.BusinessFlow.PlugIn.Args
{
    public class BeforeTrackBusinessFlowEventArgs : EventArgs
    {
        public bool Cancel { get; set; }
    }
}
