// Stand-in for the platform's Kingdee.BOS.Core.DynamicForm.PlugIn.Args.BeforeExecuteOperationTransaction: raised before an operation's transaction; a plug-in may cancel it or swap its bills.
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.DynamicForm.PlugIn.Args
{
    public class BeforeExecuteOperationTransaction : DataEntitysEventArgs
    {
        public BeforeExecuteOperationTransaction(IEnumerable<ExtendedDataEntity> selectedRows)
            : base(null)
        {
            this.SelectedRows = selectedRows == null ? new ExtendedDataEntity[0] : selectedRows.ToArray();
        }

        public ExtendedDataEntity[] SelectedRows { get; private set; }

        public bool Cancel { get; set; }

        public string CancelMessage { get; set; }
    }
}
