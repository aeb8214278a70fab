// Stand-in for the platform's Kingdee.BOS.Core.Language.PlugIn.AbstractLangTextTransServicePlugIn: the base of text translation plug-ins.
using Kingdee.BOS.Core.Language.PlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Orm;

namespace Kingdee.BOS.Core.Language.PlugIn
{
    public abstract class AbstractLangTextTransServicePlugIn : ILangTextTransServicePlugIn
    {
        public Context Context { get; private set; }

        public BusinessInfo BusinessInfo { get; private set; }

        public OperateOption Option { get; private set; }

        // Called by the service (by reflection) before the plug-in is used.
        internal void SetContext(Context ctx, BusinessInfo info, OperateOption option)
        {
            this.Context = ctx;
            this.BusinessInfo = info;
            this.Option = option;
        }

        public virtual void BeforeTrans(BeforeTransEventArgs e)
        {
        }

        public virtual void AfterTrans(AfterTransEventArgs e)
        {
        }
    }
}
