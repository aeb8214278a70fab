// Stand-in for the platform's Kingdee.BOS.Core.Report.ITreeReport: report data with the group tree shown beside it.
using System.Collections.Generic;
using Kingdee.BOS.Core.Metadata;

namespace Kingdee.BOS.Core.Report
{
    public interface ITreeReport : IReportData
    {
        List<TreeNode> ListTreeNode { get; set; }
    }
}
