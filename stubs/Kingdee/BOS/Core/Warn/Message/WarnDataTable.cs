// Stand-in for the platform's Kingdee.BOS.Core.Warn.Message.WarnDataTable: alert rows held in a DataTable.
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Kingdee.BOS.Core.Warn.Message
{
    public class WarnDataTable : WarnObjectDataCollection
    {
        private readonly Dictionary<string, string> mapFields;

        public WarnDataTable(DataTable dataTable) : this(dataTable, null)
        {
        }

        public WarnDataTable(DataTable dataTable, Dictionary<string, string> mapFields)
        {
            this.DataTable = dataTable;
            this.mapFields = mapFields;
        }

        public DataTable DataTable { get; private set; }

        public override IEnumerable<WarnRowData> Rows
        {
            get { return this.DataTable.Rows.Cast<DataRow>().Select(x => (WarnRowData)new WarnRowDataRow(x, this.mapFields)); }
        }

        public override List<string> GetFields()
        {
            return this.DataTable.Columns.Cast<DataColumn>().Select(x => x.ColumnName).ToList();
        }
    }
}
