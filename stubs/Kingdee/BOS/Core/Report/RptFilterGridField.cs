// Stand-in for the platform's Kingdee.BOS.Core.Report.RptFilterGridField: a column of a SQL report's grid.
namespace Kingdee.BOS.Core.Report
{
    public class RptFilterGridField
    {
        public string FieldName { get; set; }

        public bool Visible { get; set; }
    }
}
