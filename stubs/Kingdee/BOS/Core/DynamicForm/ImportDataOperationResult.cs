// Stand-in for the platform's Kingdee.BOS.Core.DynamicForm.ImportDataOperationResult: the result of an import, with the rows left out for errors.
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.DynamicForm
{
    public class ImportDataOperationResult : OperationResult
    {
        public DynamicObject[] errDataObjects { get; set; }
    }
}
