// Stand-in for the platform's Kingdee.BOS.Core.DynamicForm.PlugIn.Args.AfterExecuteOperationTransaction: raised after an operation's transaction with the bills that committed.
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.DynamicForm.PlugIn.Args
{
    public class AfterExecuteOperationTransaction : DataEntitysEventArgs
    {
        public AfterExecuteOperationTransaction(IEnumerable<ExtendedDataEntity> selectedRows)
            : base(null)
        {
            this.SelectedRows = selectedRows == null ? new ExtendedDataEntity[0] : selectedRows.ToArray();
        }

        public ExtendedDataEntity[] SelectedRows { get; private set; }
    }
}
