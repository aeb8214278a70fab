// Stand-in for the platform's Kingdee.BOS.Core.Metadata.QueryGroupParameter: which groups of a base data form to read, by group or by data ids, and which rows.
using Kingdee.BOS.Core.Metadata.FieldElement;

namespace Kingdee.BOS.Core.Metadata
{
    public class QueryGroupParameter
    {
        public FormMetadata MetaData { get; set; }

        public GroupField GroupField { get; set; }

        public object[] GroupPkIds { get; set; }

        public object[] PkValues { get; set; }

        public int StartRow { get; set; }

        public int EndRow { get; set; }

        public int Top { get; set; }
    }
}
