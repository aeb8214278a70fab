// Stand-in for the platform's Kingdee.BOS.Core.Warn.Message.WarnRowDataRow: an alert row over a DataRow.
using System.Collections.Generic;
using System.Data;

namespace Kingdee.BOS.Core.Warn.Message
{
    public class WarnRowDataRow : WarnRowData
    {
        private readonly Dictionary<string, string> mapFields;

        public WarnRowDataRow(DataRow dataRow) : this(dataRow, null)
        {
        }

        public WarnRowDataRow(DataRow dataRow, Dictionary<string, string> mapFields)
        {
            this.DataRow = dataRow;
            this.mapFields = mapFields;
            this.WarnDataType = WarnDataType.DataTable;
        }

        public DataRow DataRow { get; private set; }

        private string Column(string key)
        {
            string column;
            if (this.mapFields != null && this.mapFields.TryGetValue(key, out column))
            {
                return column;
            }
            return key;
        }

        public override object this[string key]
        {
            get { return this.DataRow[this.Column(key)]; }
        }

        public override bool IsExistsField(string key)
        {
            return key != null && this.DataRow.Table.Columns.Contains(this.Column(key));
        }
    }
}
