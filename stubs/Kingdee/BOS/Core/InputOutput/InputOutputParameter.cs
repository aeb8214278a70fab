// Stand-in for the platform's Kingdee.BOS.Core.InputOutput.InputOutputParameter: an import's sheets, the form they go into and how its objects are built.
using System.Data;
using Kingdee.BOS.Core.Metadata;

namespace Kingdee.BOS.Core.InputOutput
{
    public class InputOutputParameter
    {
        public BusinessInfo Info { get; set; }

        // One table a sheet: the head and each entity.
        public DataSet Source { get; set; }

        public BuildType BuildType { get; set; }
    }
}
