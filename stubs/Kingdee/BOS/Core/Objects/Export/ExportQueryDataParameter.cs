// Stand-in for the platform's Kingdee.BOS.Core.Objects.Export.ExportQueryDataParameter: how the data of an export is read.
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Objects.Export
{
    public class ExportQueryDataParameter
    {
        // The organisations base data is isolated to.
        public List<long> IsolationOrgList { get; set; } = new List<long>();
    }
}
