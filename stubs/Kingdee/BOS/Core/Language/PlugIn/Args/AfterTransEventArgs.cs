// Stand-in for the platform's Kingdee.BOS.Core.Language.PlugIn.Args.AfterTransEventArgs: what plug-ins see after translated texts are saved.
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.Language.PlugIn.Args
{
    public class AfterTransEventArgs
    {
        public DynamicObject[] DataObjects { get; set; }
    }
}
