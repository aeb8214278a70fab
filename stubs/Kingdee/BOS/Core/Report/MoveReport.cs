// Stand-in for the platform's Kingdee.BOS.Core.Report.MoveReport: the holder of a move report's data.
using System.Data;

namespace Kingdee.BOS.Core.Report
{
    public class MoveReport : ReportData, IMoveReport
    {
        public DataTable ListDataSource { get; set; }
    }
}
