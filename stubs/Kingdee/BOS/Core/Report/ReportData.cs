// Stand-in for the platform's Kingdee.BOS.Core.Report.ReportData: the plain holder of a report's data.
using System.Collections.Generic;
using System.Data;

namespace Kingdee.BOS.Core.Report
{
    public class ReportData : IReportData
    {
        public DataTable DataSource { get; set; }

        public ReportProperty ReportProperty { get; set; }

        public ReportHeader ReportHeader { get; set; }

        public ReportHeader ReportHeaderForDesigner { get; set; }

        public ReportTitles ReportTitles { get; set; }

        public bool DynamicHeader { get; set; }

        public int RowCount { get; set; }

        public DataTable SummaryDataTable { get; set; }

        public List<SummaryField> SummaryFields { get; set; }

        public Dictionary<string, int> MaxDecimalData { get; set; }
    }
}
