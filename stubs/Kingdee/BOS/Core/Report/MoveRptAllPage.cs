// Stand-in for the platform's Kingdee.BOS.Core.Report.MoveRptAllPage: every page of a move report, for export.
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Report
{
    public class MoveRptAllPage
    {
        public List<IMoveReport> Pages { get; set; } = new List<IMoveReport>();
    }
}
