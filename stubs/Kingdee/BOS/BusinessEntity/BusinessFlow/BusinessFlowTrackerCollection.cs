// Stand-in for the platform's Kingdee.BOS.BusinessEntity.BusinessFlow.BusinessFlowTrackerCollection: TODO
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.BusinessEntity.BusinessFlow
{
    public class BusinessFlowTrackerCollection : Collection<BusinessFlowTracker>
    {
        public BusinessFlowTrackerCollection()
        {
        }

        public BusinessFlowTrackerCollection(IList<BusinessFlowTracker> items)
            : base(new List<BusinessFlowTracker>(items))
        {
        }

        public PkSnapshot PkSnapshot { get; set; }
    }
}
