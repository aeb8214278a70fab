// Stand-in for the platform's Kingdee.BOS.Core.DynamicForm.AppServiceNoTransArgs: the bills a business service works on outside the transaction.
using System;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.DynamicForm
{
    public class AppServiceNoTransArgs : EventArgs
    {
        public AppServiceNoTransArgs(DynamicObject[] dataEntities)
        {
            this.DataEntities = dataEntities;
        }

        public DynamicObject[] DataEntities { get; private set; }
    }
}
