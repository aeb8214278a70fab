// Stand-in for the platform's Kingdee.BOS.Core.Warn.PlugIn.AbstractWarnServicePlugIn: base of the plug-ins an alert object registers for its runs.
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.Warn.PlugIn.Args;

namespace Kingdee.BOS.Core.Warn.PlugIn
{
    public abstract class AbstractWarnServicePlugIn
    {
        public Context Context { get; private set; }

        public IWarnHelper WarnHelper { get; private set; }

        public void SetContext(Context context, IWarnHelper warnHelper)
        {
            this.Context = context;
            this.WarnHelper = warnHelper;
        }

        public virtual void BeforeParseWarnMessage(BeforeParseWarnMessageEventArgs e)
        {
        }

        public virtual void AfterWarnConditionParse(AfterWarnConditionParseArgs e)
        {
        }

        public virtual void ExcuteWarnParse(ExcuteWarnParseEventArgs e)
        {
        }

        public virtual void AfterParseWarnMessage(AfterParseWarnMessageEventArgs e)
        {
        }

        public virtual void BeforeSendWarnMessage(BeforeSendWarnMessageEventArgs e)
        {
        }

        public virtual void AfterSendWarnMessage(AfterSendWarnMessageEventArgs e)
        {
        }

        public virtual void BeforeBuildMessageItem(BeforeBuildMessageItemEventArgs e)
        {
        }

        public virtual void AfterBuildMessageItem(AfterBuildMessageItemEventArgs e)
        {
        }
    }
}
