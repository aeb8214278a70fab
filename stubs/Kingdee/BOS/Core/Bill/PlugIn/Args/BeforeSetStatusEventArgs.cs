// Stand-in for the platform's Kingdee.BOS.Core.Bill.PlugIn.Args.BeforeSetStatusEventArgs: the bills of an operation about to run; a plug-in may stop it.
using System.ComponentModel;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.Bill.PlugIn.Args
{
    public class BeforeSetStatusEventArgs : CancelEventArgs
    {
        public DynamicObject[] DataEntities { get; set; }
    }
}
