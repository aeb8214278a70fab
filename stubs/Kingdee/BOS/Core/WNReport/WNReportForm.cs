// Stand-in for the platform's Kingdee.BOS.Core.WNReport.WNReportForm: the form of a developer (WN) report, with its design.
using Kingdee.BOS.Core.Metadata.FormElement;

namespace Kingdee.BOS.Core.WNReport
{
    public class WNReportForm : Form
    {
        public Bill.BillDesignInfo.BillDesignInfo BillDesignInfo { get; set; } = new Bill.BillDesignInfo.BillDesignInfo();
    }
}
