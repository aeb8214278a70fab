// Stand-in for the platform's Kingdee.BOS.Core.Bill.PlugIn.WriteBackArgs.AfterConvertLinkWritebackEventArgs: raised with the source rows the state tracker wrote back.
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.StateTracker;

namespace Kingdee.BOS.Core.Bill.PlugIn.WriteBackArgs
{
    public class AfterConvertLinkWritebackEventArgs : StateTrackerWriteBackEventArgs
    {
        public AfterConvertLinkWritebackEventArgs(ExtendedDataEntitySet sourceEntitySet, Context context, BusinessInfo sourceBusinessInfo, BusinessStateElement sourceState, BusinessStateElement targetState, StateTrackerElement stateTracker)
            : base(context, sourceBusinessInfo, sourceState, targetState, stateTracker)
        {
            this.SourceEntitySet = sourceEntitySet;
        }
    }
}
