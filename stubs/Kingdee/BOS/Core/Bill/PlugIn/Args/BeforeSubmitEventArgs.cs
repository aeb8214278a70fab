// Stand-in for the platform's Kingdee.BOS.Core.Bill.PlugIn.Args.BeforeSubmitEventArgs: the bills of an operation about to run; a plug-in may stop it.
using System.ComponentModel;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.Bill.PlugIn.Args
{
    public class BeforeSubmitEventArgs : CancelEventArgs
    {
        public DynamicObject[] DataEntities { get; set; }
    }
}
