// Stand-in for the platform's Kingdee.BOS.Core.Warn.Message.WarnSolutionInfo: an alert plan's data source and display settings, with their metadata.
using Kingdee.BOS.Core.Metadata;

namespace Kingdee.BOS.Core.Warn.Message
{
    public class WarnSolutionInfo
    {
        public string WarnId { get; set; }

        public string WarnObject { get; set; }

        public long WarnDetailShowSetId { get; set; }

        public string DataSourceId { get; set; }

        public FormMetadata DataSourceFormMetadata { get; set; }

        public FormMetadata WarnDetailShowSetMetadata { get; set; }
    }
}
