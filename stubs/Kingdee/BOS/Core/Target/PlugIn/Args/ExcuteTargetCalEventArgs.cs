// Stand-in for the platform's Kingdee.BOS.Core.Target.PlugIn.Args.ExcuteTargetCalEventArgs: a request to a plug-in to calculate a target; it adds the values.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Target.PlugIn.Args
{
    public class ExcuteTargetCalEventArgs : EventArgs
    {
        public ExcuteTargetCalEventArgs(TargetInformation target, Context context)
        {
            this.Target = target;
            this.Context = context;
            this.TargetValues = new List<TargetValue>();
        }

        public TargetInformation Target { get; private set; }

        public Context Context { get; private set; }

        public List<TargetValue> TargetValues { get; private set; }
    }
}
