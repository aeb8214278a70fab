// Stand-in for the platform's Kingdee.BOS.BusinessEntity.BusinessFlow.BFDataSet: business-flow rows backed up as text, table by table.
using System.Collections.Generic;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.BusinessEntity.BusinessFlow
{
    [DataEntityType]
    public class BFDataSet
    {
        [CollectionProperty]
        public List<BFDataTable> Tables { get; set; } = new List<BFDataTable>();
    }
}
