// Stand-in for the platform's Kingdee.BOS.Core.Bill.PlugIn.Args.AfterDeleteEventArgs: the bills of an operation that has run (or failed).
using System;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.Bill.PlugIn.Args
{
    public class AfterDeleteEventArgs : EventArgs
    {
        public DynamicObject[] DataEntities { get; set; }
    }
}
