using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.App.Core.StateTracker.DataEntities
{
    // 状态标识
    [DataEntityType]
    public class StateIdentifier<T>
    {
        // 状态标识
        [SimpleProperty]
        public string State { get; set; }

        // 当前状态实体
        [ComplexProperty]
        public T Id { get; set; }
    }
}
