// Stand-in for the platform's Kingdee.BOS.Core.Report.IMoveReport: the data of a list-and-detail (move) report: the list and the detail of its current row.
using System.Data;

namespace Kingdee.BOS.Core.Report
{
    public interface IMoveReport : IReportData
    {
        DataTable ListDataSource { get; set; }
    }
}
