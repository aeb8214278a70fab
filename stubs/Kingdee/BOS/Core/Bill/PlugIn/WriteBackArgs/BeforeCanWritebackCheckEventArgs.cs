// Stand-in for the platform's Kingdee.BOS.Core.Bill.PlugIn.WriteBackArgs.BeforeCanWritebackCheckEventArgs: lets plug-ins turn off a write-back check (high limit, auto close).
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.StateTracker;

namespace Kingdee.BOS.Core.Bill.PlugIn.WriteBackArgs
{
    public class BeforeCanWritebackCheckEventArgs : StateTrackerWriteBackEventArgs
    {
        public BeforeCanWritebackCheckEventArgs(Context context, BusinessInfo sourceBusinessInfo, BusinessStateElement sourceState, BusinessStateElement targetState, StateTrackerElement stateTracker)
            : base(context, sourceBusinessInfo, sourceState, targetState, stateTracker)
        {
        }

        public bool IsCancelCheck { get; set; }
    }
}
