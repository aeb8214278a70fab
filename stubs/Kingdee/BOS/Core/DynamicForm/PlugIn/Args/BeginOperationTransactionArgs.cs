// Stand-in for the platform's Kingdee.BOS.Core.DynamicForm.PlugIn.Args.BeginOperationTransactionArgs: raised as an operation's transaction starts.
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.DynamicForm.PlugIn.Args
{
    public class BeginOperationTransactionArgs : DataEntitysEventArgs
    {
        public BeginOperationTransactionArgs(DynamicObject[] dataEntitys)
            : base(dataEntitys)
        {
        }

        public bool CancelOperation { get; set; }

        public bool CancelFormService { get; set; }
    }
}
