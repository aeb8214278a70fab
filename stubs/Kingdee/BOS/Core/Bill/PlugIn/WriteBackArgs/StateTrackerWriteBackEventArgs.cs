// Stand-in for the platform's Kingdee.BOS.Core.Bill.PlugIn.WriteBackArgs.StateTrackerWriteBackEventArgs: what the state tracker's write-back events share (source form, states, tracker schema).
using System;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.StateTracker;

namespace Kingdee.BOS.Core.Bill.PlugIn.WriteBackArgs
{
    public abstract class StateTrackerWriteBackEventArgs : EventArgs
    {
        protected StateTrackerWriteBackEventArgs(Context context, BusinessInfo sourceBusinessInfo, BusinessStateElement sourceState, BusinessStateElement targetState, StateTrackerElement stateTracker)
        {
            this.Context = context;
            this.SourceBusinessInfo = sourceBusinessInfo;
            this.SourceState = sourceState;
            this.TargetState = targetState;
            this.StateTracker = stateTracker;
        }

        public Context Context { get; private set; }

        public BusinessInfo SourceBusinessInfo { get; private set; }

        public BusinessStateElement SourceState { get; private set; }

        public BusinessStateElement TargetState { get; private set; }

        public StateTrackerElement StateTracker { get; private set; }

        public ExtendedDataEntitySet SourceEntitySet { get; set; }
    }
}
