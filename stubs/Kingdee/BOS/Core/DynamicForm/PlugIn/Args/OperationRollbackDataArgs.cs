// Stand-in for the platform's Kingdee.BOS.Core.DynamicForm.PlugIn.Args.OperationRollbackDataArgs: raised when an operation's transaction is rolled back.
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.DynamicForm.PlugIn.Args
{
    public class OperationRollbackDataArgs : DataEntitysEventArgs
    {
        public OperationRollbackDataArgs(DynamicObject[] dataEntitys)
            : base(dataEntitys)
        {
        }
    }
}
