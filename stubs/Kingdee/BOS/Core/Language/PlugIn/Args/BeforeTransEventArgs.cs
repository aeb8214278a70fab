// Stand-in for the platform's Kingdee.BOS.Core.Language.PlugIn.Args.BeforeTransEventArgs: what plug-ins see before translated texts are saved; they may cancel.
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.Language.PlugIn.Args
{
    public class BeforeTransEventArgs
    {
        public DynamicObject[] DataObjects { get; set; }

        public bool Cancel { get; set; }

        public string CancelMessage { get; set; }
    }
}
