// Stand-in for the platform's Kingdee.BOS.Core.Warn.PlugIn.WarnMessagePlugInProxy: raises alert message events on each message plug-in in turn.
using System.Collections.Generic;
using Kingdee.BOS.Core.Warn.PlugIn.Args;

namespace Kingdee.BOS.Core.Warn.PlugIn
{
    public class WarnMessagePlugInProxy
    {
        private readonly List<AbstractWarnMessagePlugIn> plugIns;

        public WarnMessagePlugInProxy(List<AbstractWarnMessagePlugIn> plugIns)
        {
            this.plugIns = plugIns ?? new List<AbstractWarnMessagePlugIn>();
        }

        public void FireBeforeProcessWarnMessage(BeforeProcessWarnMessageEventArgs e)
        {
            this.plugIns.ForEach(x => x.BeforeProcessWarnMessage(e));
        }

        public void FireProcessWarnMessage(ProcessWarnMessageEventArgs e)
        {
            this.plugIns.ForEach(x => x.ProcessWarnMessage(e));
        }
    }
}
