// Stand-in for the platform's Kingdee.BOS.Core.Bill.PlugIn.Args.AfterSubmitEventArgs: the bills of an operation that has run (or failed).
using System;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.Bill.PlugIn.Args
{
    public class AfterSubmitEventArgs : EventArgs
    {
        public DynamicObject[] DataEntities { get; set; }
    }
}
