// Stand-in for the platform's Kingdee.BOS.Core.DynamicForm.PlugIn.Args.BeginSetStatusTransactionArgs: the begin of a status change's transaction, with the rows it changes.
using System.Collections.Generic;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.DynamicForm.PlugIn.Args
{
    public class BeginSetStatusTransactionArgs : BeginOperationTransactionArgs
    {
        public BeginSetStatusTransactionArgs(DynamicObject[] dataEntitys, string entityKey, List<KeyValuePair<object, object>> pkEntryIds, List<object> paras)
            : base(dataEntitys)
        {
            this.EntityKey = entityKey;
            this.PkEntryIds = pkEntryIds;
            this.Paras = paras;
        }

        // The entity whose status field changes (the head or an entry).
        public string EntityKey { get; private set; }

        // The bill and entry keys of the rows changed.
        public List<KeyValuePair<object, object>> PkEntryIds { get; private set; }

        public List<object> Paras { get; private set; }
    }
}
