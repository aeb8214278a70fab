// Stand-in for the platform's Kingdee.BOS.Core.Metadata.StateTracker.TrackerMetaData: the stored metadata of a state tracker.
using System;

namespace Kingdee.BOS.Core.Metadata.StateTracker
{
    [Serializable]
    public class TrackerMetaData : AbstractBusinessMetadata
    {
        public StateTrackerElement Tracker { get; set; }
    }
}
