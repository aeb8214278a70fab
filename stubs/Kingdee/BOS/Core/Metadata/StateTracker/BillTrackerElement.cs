// Stand-in for the platform's Kingdee.BOS.Core.Metadata.StateTracker.BillTrackerElement: a state tracker a bill form takes part in (which tracker, which state, which field it writes).
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core.Bill.PlugIn;
using Kingdee.BOS.Core.Metadata.FormElement;

namespace Kingdee.BOS.Core.Metadata.StateTracker
{
    public class BillTrackerElement : Element
    {
        public string StateTrackerID { get; set; }

        public string StateKey { get; set; }

        public string WriteFieldKey { get; set; }

        // The expression the tracker's state is worked out with.
        public string Formula { get; set; }

        public StateTrackerElement StateTracker { get; set; }

        public TrackerRuleElement TrackerRule { get; set; }

        public List<ViewStateElement> ViewStates { get; } = new List<ViewStateElement>();

        public List<PlugIn> StateTrackerPlugins { get; } = new List<PlugIn>();

        // The tracker's enabled plug-ins, in their order, made from their class names.
        public List<AbstractStateTrackerPlugIn> CreateServicePlugIns(Context ctx, BusinessInfo businessInfo)
        {
            List<AbstractStateTrackerPlugIn> plugIns = new List<AbstractStateTrackerPlugIn>();
            foreach (PlugIn item in this.StateTrackerPlugins.Where(p => p.IsEnabled).OrderBy(p => p.OrderId))
            {
                AbstractStateTrackerPlugIn plugIn = TypesContainer.CreateInstance<AbstractStateTrackerPlugIn>(item.ClassName);
                plugIn.Context = ctx;
                plugIn.BusinessInfo = businessInfo;
                plugIns.Add(plugIn);
            }
            return plugIns;
        }
    }
}
