// Stand-in for the platform's Kingdee.BOS.Core.Bill.PlugIn.WriteBackArgs.AfterCustomReadFieldsEventArgs: the live list of source fields the state tracker's write-back reads.
using System.Collections.Generic;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.StateTracker;

namespace Kingdee.BOS.Core.Bill.PlugIn.WriteBackArgs
{
    public class AfterCustomReadFieldsEventArgs : StateTrackerWriteBackEventArgs
    {
        public AfterCustomReadFieldsEventArgs(List<Field> customReadFields, Context context, BusinessInfo sourceBusinessInfo, BusinessStateElement sourceState, BusinessStateElement targetState, StateTrackerElement stateTracker)
            : base(context, sourceBusinessInfo, sourceState, targetState, stateTracker)
        {
            this.CustomReadFields = customReadFields;
        }

        public List<Field> CustomReadFields { get; private set; }
    }
}
