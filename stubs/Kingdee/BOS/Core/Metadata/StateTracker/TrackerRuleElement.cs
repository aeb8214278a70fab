// Stand-in for the platform's Kingdee.BOS.Core.Metadata.StateTracker.TrackerRuleElement: the rule of a bill's state tracker: the condition a bill must meet to be tracked.
using System;

namespace Kingdee.BOS.Core.Metadata.StateTracker
{
    [Serializable]
    public class TrackerRuleElement : Element
    {
        public string PreCondition { get; set; }
    }
}
