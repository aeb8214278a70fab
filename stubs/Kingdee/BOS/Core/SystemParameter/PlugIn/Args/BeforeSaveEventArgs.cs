// Stand-in for the platform's Kingdee.BOS.Core.SystemParameter.PlugIn.Args.BeforeSaveEventArgs: system parameters about to be checked or saved; a plug-in may stop it.
using System.ComponentModel;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.SystemParameter.PlugIn.Args
{
    public class BeforeSaveEventArgs : CancelEventArgs
    {
        public DynamicObject DataEntity { get; set; }
    }
}
