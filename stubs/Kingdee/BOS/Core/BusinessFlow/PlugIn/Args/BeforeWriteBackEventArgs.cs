// Stand-in for the platform's Kingdee.BOS.Core.BusinessFlow.PlugIn.Args.BeforeWriteBackEventArgs: lets plug-ins skip a write-back rule, or its network control.
using System;
using Kingdee.BOS.Core.Metadata;

namespace Kingdee.BOS.Core.BusinessFlow.PlugIn.Args
{
    public class BeforeWriteBackEventArgs : EventArgs
    {
        public BusinessInfo SourceBusinessInfo { get; set; }

        public WriteBackRuleElement Rule { get; set; }

        public bool Cancel { get; set; }

        public bool IsCancelNetworkCtrl { get; set; }
    }
}
