// Stand-in for the platform's Kingdee.BOS.Core.DynamicForm.SaveOperationResult: the result of a save, with the bills as the save wrote them.
using System.Collections.Generic;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.DynamicForm
{
    public class SaveOperationResult : OperationResult
    {
        public SaveOperationResult()
        {
        }

        public SaveOperationResult(IEnumerable<DynamicObject> dataEntities, int startIndex)
            : base(dataEntities, startIndex)
        {
        }

        public DynamicObject[] DataObject { get; set; }
    }
}
