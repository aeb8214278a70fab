// Stand-in for the platform's Kingdee.BOS.Core.Report.SqlReportQueryResult: the rows a SQL report read, or the table it wrote them to.
using System.Data;

namespace Kingdee.BOS.Core.Report
{
    public class SqlReportQueryResult
    {
        public DataTable DataSource { get; set; }

        public string TableName { get; set; }

        public System.Collections.Generic.List<RptFilterGridField> RptGridFields { get; set; }
    }
}
