// Stand-in for the platform's Kingdee.BOS.Core.Target.PlugIn.TargetCalculatePlugInProxy: hands a calculation to the target's plug-in and returns the values it made.
using System.Collections.Generic;
using Kingdee.BOS.Core.Target.PlugIn.Args;

namespace Kingdee.BOS.Core.Target.PlugIn
{
    public class TargetCalculatePlugInProxy
    {
        private readonly AbstractTargetCalculatePlugIn _plugIn;

        public TargetCalculatePlugInProxy(AbstractTargetCalculatePlugIn plugIn)
        {
            _plugIn = plugIn;
        }

        public List<TargetValue> FireExcuteTargetCalculate(ExcuteTargetCalEventArgs e)
        {
            if (_plugIn != null)
            {
                _plugIn.ExcuteTargetCalculate(e);
            }
            return e.TargetValues;
        }
    }
}
