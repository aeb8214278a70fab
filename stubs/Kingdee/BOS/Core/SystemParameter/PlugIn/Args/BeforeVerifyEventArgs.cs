// Stand-in for the platform's Kingdee.BOS.Core.SystemParameter.PlugIn.Args.BeforeVerifyEventArgs: system parameters about to be checked or saved; a plug-in may stop it.
using System.ComponentModel;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.SystemParameter.PlugIn.Args
{
    public class BeforeVerifyEventArgs : CancelEventArgs
    {
        public DynamicObject DataEntity { get; set; }
    }
}
