// Stand-in for the platform's Kingdee.BOS.BusinessEntity.BusinessFlow.BFDataTable: one backed-up table: its name, its field names (comma-joined) and its rows.
using System.Collections.Generic;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.BusinessEntity.BusinessFlow
{
    [DataEntityType]
    public class BFDataTable
    {
        [SimpleProperty]
        public string TableName { get; set; }

        [SimpleProperty]
        public string FldNames { get; set; }

        [CollectionProperty]
        public List<BFDataRow> Rows { get; set; } = new List<BFDataRow>();
    }
}
