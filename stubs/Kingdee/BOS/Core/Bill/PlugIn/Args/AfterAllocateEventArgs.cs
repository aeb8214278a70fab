// Stand-in for the platform's Kingdee.BOS.Core.Bill.PlugIn.Args.AfterAllocateEventArgs: the bills of an operation that has run (or failed).
using System;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.Bill.PlugIn.Args
{
    public class AfterAllocateEventArgs : EventArgs
    {
        public DynamicObject[] DataEntities { get; set; }
    }
}
