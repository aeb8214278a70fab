// Stand-in for the platform's Kingdee.BOS.Core.Bill.PlugIn.WriteBackArgs.AfterSaveWritebackDataEventArgs: raised with the source rows the state tracker wrote back.
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.StateTracker;

namespace Kingdee.BOS.Core.Bill.PlugIn.WriteBackArgs
{
    public class AfterSaveWritebackDataEventArgs : StateTrackerWriteBackEventArgs
    {
        public AfterSaveWritebackDataEventArgs(ExtendedDataEntitySet sourceEntitySet, Context context, BusinessInfo sourceBusinessInfo, BusinessStateElement sourceState, BusinessStateElement targetState, StateTrackerElement stateTracker)
            : base(context, sourceBusinessInfo, sourceState, targetState, stateTracker)
        {
            this.SourceEntitySet = sourceEntitySet;
        }
    }
}
