// Stand-in for the platform's Kingdee.BOS.Core.Warn.PlugIn.WarnLightAppMessagePlugInProxy: raises light-app message events on each plug-in in turn.
using System.Collections.Generic;
using Kingdee.BOS.Core.Warn.PlugIn.Args;

namespace Kingdee.BOS.Core.Warn.PlugIn
{
    public class WarnLightAppMessagePlugInProxy
    {
        private readonly List<IWarnLightAppMessagePlugIn> plugIns;

        public WarnLightAppMessagePlugInProxy(List<IWarnLightAppMessagePlugIn> plugIns)
        {
            this.plugIns = plugIns ?? new List<IWarnLightAppMessagePlugIn>();
        }

        public void BeforeProcessWarnMessage(BeforeProcessLightAppMessageEventArgs e)
        {
            this.plugIns.ForEach(x => x.BeforeProcessWarnMessage(e));
        }

        public void OnProcessWarnMessage(ProcessLightAppMessageEventArgs e)
        {
            this.plugIns.ForEach(x => x.OnProcessWarnMessage(e));
        }

        public void AfterProcessLigthAppWarnMessage(AfterProcessLightAppMessageEventArgs e)
        {
            this.plugIns.ForEach(x => x.AfterProcessLigthAppWarnMessage(e));
        }
    }
}
