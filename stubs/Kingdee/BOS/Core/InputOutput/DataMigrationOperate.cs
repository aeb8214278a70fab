// Stand-in for the platform's Kingdee.BOS.Core.InputOutput.DataMigrationOperate: the outcome of one imported row.
using Kingdee.BOS.Core.DynamicForm;

namespace Kingdee.BOS.Core.InputOutput
{
    public class DataMigrationOperate : OperateResult
    {
    }
}
