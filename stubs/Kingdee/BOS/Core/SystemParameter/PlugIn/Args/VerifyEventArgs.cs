// Stand-in for the platform's Kingdee.BOS.Core.SystemParameter.PlugIn.Args.VerifyEventArgs: system parameters being checked or saved.
using System;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.SystemParameter.PlugIn.Args
{
    public class VerifyEventArgs : EventArgs
    {
        public DynamicObject DataEntity { get; set; }
    }
}
