// Stand-in for the platform's Kingdee.BOS.Core.DynamicForm.TrackOperationResult: the result of a tracking operation, with the nodes it found.
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.DynamicForm
{
    public class TrackOperationResult : OperationResult
    {
        public DynamicObject[] DataObject { get; set; }
    }
}
