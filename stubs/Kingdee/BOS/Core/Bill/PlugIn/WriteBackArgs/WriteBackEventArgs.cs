// Stand-in for the platform's Kingdee.BOS.Core.Bill.PlugIn.WriteBackArgs.WriteBackEventArgs: lets plug-ins cancel the state tracker's write-back to one source form.
using System;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.StateTracker;

namespace Kingdee.BOS.Core.Bill.PlugIn.WriteBackArgs
{
    public class WriteBackEventArgs : EventArgs
    {
        public WriteBackEventArgs(Context context, BusinessInfo targetBusinessInfo, BusinessInfo sourceBusinessInfo, BillTrackerElement billTracker)
        {
            this.Context = context;
            this.TargetBusinessInfo = targetBusinessInfo;
            this.SourceBusinessInfo = sourceBusinessInfo;
            this.BillTracker = billTracker;
        }

        public Context Context { get; private set; }

        public BusinessInfo TargetBusinessInfo { get; private set; }

        public BusinessInfo SourceBusinessInfo { get; private set; }

        public BillTrackerElement BillTracker { get; private set; }

        public bool IsCancel { get; set; }
    }
}
