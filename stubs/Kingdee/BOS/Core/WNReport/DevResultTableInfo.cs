// Stand-in for the platform's Kingdee.BOS.Core.WNReport.DevResultTableInfo: a table of a developer report's result and the form it comes from.
using Kingdee.BOS.Core.Metadata;

namespace Kingdee.BOS.Core.WNReport
{
    public class DevResultTableInfo
    {
        public string TableName { get; set; }

        public FormMetadata Metadata { get; set; }
    }
}
