// Stand-in for the platform's Kingdee.BOS.Core.Report.TreeReport: the holder of a tree report's data.
using System.Collections.Generic;
using Kingdee.BOS.Core.Metadata;

namespace Kingdee.BOS.Core.Report
{
    public class TreeReport : ReportData, ITreeReport
    {
        public List<TreeNode> ListTreeNode { get; set; }
    }
}
