// Stand-in for the platform's Kingdee.BOS.Core.Bill.PlugIn.WriteBackArgs.AfterEntityWritebackEventArgs: raised for each source row a write-back step changed.
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.StateTracker;

namespace Kingdee.BOS.Core.Bill.PlugIn.WriteBackArgs
{
    public class AfterEntityWritebackEventArgs : StateTrackerWriteBackEventArgs
    {
        public AfterEntityWritebackEventArgs(ExtendedDataEntity dataEntity, Context context, BusinessInfo sourceBusinessInfo, BusinessStateElement sourceState, BusinessStateElement targetState, StateTrackerElement stateTracker)
            : base(context, sourceBusinessInfo, sourceState, targetState, stateTracker)
        {
            this.DataEntity = dataEntity;
        }

        public ExtendedDataEntity DataEntity { get; private set; }
    }
}
