// Stand-in for the platform's Kingdee.BOS.Core.Target.TargetInformation: the target a calculation plug-in is asked to calculate.
using System;

namespace Kingdee.BOS.Core.Target
{
    [Serializable]
    public class TargetInformation
    {
        public TargetInformation(TargetSchedule schedule)
        {
            this.Schedule = schedule;
        }

        public TargetSchedule Schedule { get; private set; }
    }
}
