// Stand-in for the platform's Kingdee.BOS.Core.Bill.PlugIn.Args.SaveBillFailedEventArgs: the bills of an operation that has run (or failed).
using System;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.Bill.PlugIn.Args
{
    public class SaveBillFailedEventArgs : EventArgs
    {
        public DynamicObject[] DataEntities { get; set; }
    }
}
