// Stand-in for the platform's Kingdee.BOS.BusinessEntity.BusinessFlow.BusinessFlowInstanceCollection: TODO
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.BusinessEntity.BusinessFlow
{
    public class BusinessFlowInstanceCollection : Collection<BusinessFlowInstance>
    {
        public BusinessFlowInstanceCollection()
        {
        }

        public BusinessFlowInstanceCollection(IList<BusinessFlowInstance> items)
            : base(new List<BusinessFlowInstance>(items))
        {
        }

        public PkSnapshot PkSnapshot { get; set; }
    }
}
