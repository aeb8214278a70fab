// Stand-in for the platform's Kingdee.BOS.Core.CommonFilter.SQLFilterRow: the value a SQL report's filter gives one keyword.
namespace Kingdee.BOS.Core.CommonFilter
{
    public class SQLFilterRow
    {
        public SQLFilterRow(SQLFilterField field, string value, string caption, bool isSystem)
        {
            this.FilterField = field;
            this.Value = value;
            this.Caption = caption;
            this.IsSystem = isSystem;
        }

        public SQLFilterField FilterField { get; private set; }

        public string Value { get; set; }

        public string Caption { get; set; }

        public bool IsSystem { get; set; }
    }
}
