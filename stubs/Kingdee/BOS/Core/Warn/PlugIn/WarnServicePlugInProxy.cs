// Stand-in for the platform's Kingdee.BOS.Core.Warn.PlugIn.WarnServicePlugInProxy: raises an alert run's events on each of its plug-ins in turn.
using System.Collections.Generic;
using Kingdee.BOS.Core.Warn.PlugIn.Args;

namespace Kingdee.BOS.Core.Warn.PlugIn
{
    public class WarnServicePlugInProxy
    {
        private readonly List<AbstractWarnServicePlugIn> plugIns;

        public WarnServicePlugInProxy(List<AbstractWarnServicePlugIn> plugIns)
        {
            this.plugIns = plugIns ?? new List<AbstractWarnServicePlugIn>();
        }

        public void FireBeforeParseWarnMessage(BeforeParseWarnMessageEventArgs e)
        {
            this.plugIns.ForEach(x => x.BeforeParseWarnMessage(e));
        }

        public void FireAfterWarnConditionParse(AfterWarnConditionParseArgs e)
        {
            this.plugIns.ForEach(x => x.AfterWarnConditionParse(e));
        }

        public void FireExcuteWarnParse(ExcuteWarnParseEventArgs e)
        {
            this.plugIns.ForEach(x => x.ExcuteWarnParse(e));
        }

        public void FireAfterParseWarnMessage(AfterParseWarnMessageEventArgs e)
        {
            this.plugIns.ForEach(x => x.AfterParseWarnMessage(e));
        }

        public void FireBeforeSendWarnMessage(BeforeSendWarnMessageEventArgs e)
        {
            this.plugIns.ForEach(x => x.BeforeSendWarnMessage(e));
        }

        public void FireAfterSendWarnMessage(AfterSendWarnMessageEventArgs e)
        {
            this.plugIns.ForEach(x => x.AfterSendWarnMessage(e));
        }

        public void BeforeBuildMessageItem(BeforeBuildMessageItemEventArgs e)
        {
            this.plugIns.ForEach(x => x.BeforeBuildMessageItem(e));
        }

        public void AfterBuildMessageItem(AfterBuildMessageItemEventArgs e)
        {
            this.plugIns.ForEach(x => x.AfterBuildMessageItem(e));
        }
    }
}
