// Stand-in for the platform's Kingdee.BOS.Core.Bill.PlugIn.Args.AfterSaveEventArgs: the bills of an operation that has run (or failed).
using System;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.Bill.PlugIn.Args
{
    public class AfterSaveEventArgs : EventArgs
    {
        public DynamicObject[] DataEntities { get; set; }
    }
}
