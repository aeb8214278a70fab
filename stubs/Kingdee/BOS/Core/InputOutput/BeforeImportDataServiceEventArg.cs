// Stand-in for the platform's Kingdee.BOS.Core.InputOutput.BeforeImportDataServiceEventArg: the rows about to be imported and the staged rows they came from.
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.InputOutput
{
    public class BeforeImportDataServiceEventArg
    {
        public DynamicObject[] DataArray { get; set; }

        public DynamicObject[] TempDataArray { get; set; }
    }
}
