// Stand-in for the platform's Kingdee.BOS.BusinessEntity.BusinessFlow.BFDataRow: one backed-up row, its values comma-joined.
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.BusinessEntity.BusinessFlow
{
    [DataEntityType]
    public class BFDataRow
    {
        [SimpleProperty]
        public string FldValues { get; set; }
    }
}
