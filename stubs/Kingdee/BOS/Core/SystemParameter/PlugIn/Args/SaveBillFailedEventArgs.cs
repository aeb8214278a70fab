// Stand-in for the platform's Kingdee.BOS.Core.SystemParameter.PlugIn.Args.SaveBillFailedEventArgs: system parameters being checked or saved.
using System;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.SystemParameter.PlugIn.Args
{
    public class SaveBillFailedEventArgs : EventArgs
    {
        public DynamicObject DataEntity { get; set; }
    }
}
