// Stand-in for the platform's Kingdee.BOS.Core.DynamicForm.PlugIn.Args.EndOperationTransactionArgs: raised when an operation's work in its transaction is done.
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.DynamicForm.PlugIn.Args
{
    public class EndOperationTransactionArgs : DataEntitysEventArgs
    {
        public EndOperationTransactionArgs(DynamicObject[] dataEntitys)
            : base(dataEntitys)
        {
        }
    }
}
