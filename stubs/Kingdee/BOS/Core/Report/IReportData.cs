// Stand-in for the platform's Kingdee.BOS.Core.Report.IReportData: a report's rows and what the client shows them with.
using System.Collections.Generic;
using System.Data;

namespace Kingdee.BOS.Core.Report
{
    public interface IReportData
    {
        DataTable DataSource { get; set; }

        ReportProperty ReportProperty { get; set; }

        ReportHeader ReportHeader { get; set; }

        ReportHeader ReportHeaderForDesigner { get; set; }

        ReportTitles ReportTitles { get; set; }

        bool DynamicHeader { get; set; }

        int RowCount { get; set; }

        DataTable SummaryDataTable { get; set; }

        List<SummaryField> SummaryFields { get; set; }

        // The most decimals each summed column shows, by column.
        Dictionary<string, int> MaxDecimalData { get; set; }
    }
}
