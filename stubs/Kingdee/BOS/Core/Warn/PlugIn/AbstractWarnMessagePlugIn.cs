// Stand-in for the platform's Kingdee.BOS.Core.Warn.PlugIn.AbstractWarnMessagePlugIn: base of the plug-ins that process alert messages.
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Warn.PlugIn.Args;

namespace Kingdee.BOS.Core.Warn.PlugIn
{
    public abstract class AbstractWarnMessagePlugIn
    {
        public Context Context { get; private set; }

        public BusinessInfo WarnObjectBusinessInfo { get; private set; }

        public BusinessInfo WarnDataSourceBusinessInfo { get; private set; }

        public BusinessInfo WarnSolutionBusinessInfo { get; private set; }

        public object Tag { get; private set; }

        public void SetContext(Context context, BusinessInfo warnObjectBusinessInfo, BusinessInfo warnDataSourceBusinessInfo, BusinessInfo warnSolutionBusinessInfo, object tag)
        {
            this.Context = context;
            this.WarnObjectBusinessInfo = warnObjectBusinessInfo;
            this.WarnDataSourceBusinessInfo = warnDataSourceBusinessInfo;
            this.WarnSolutionBusinessInfo = warnSolutionBusinessInfo;
            this.Tag = tag;
        }

        public virtual void BeforeProcessWarnMessage(BeforeProcessWarnMessageEventArgs e)
        {
        }

        public virtual void ProcessWarnMessage(ProcessWarnMessageEventArgs e)
        {
        }
    }
}
