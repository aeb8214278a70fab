// Stand-in for the platform's Kingdee.BOS.Core.Target.PlugIn.AbstractTargetCalculatePlugIn: the base of target calculation plug-ins; by default it calculates nothing.
using Kingdee.BOS.Core.Target.PlugIn.Args;

namespace Kingdee.BOS.Core.Target.PlugIn
{
    public abstract class AbstractTargetCalculatePlugIn
    {
        public Context Context { get; private set; }

        public void SetContext(Context context)
        {
            this.Context = context;
        }

        public virtual void ExcuteTargetCalculate(ExcuteTargetCalEventArgs e)
        {
        }
    }
}
