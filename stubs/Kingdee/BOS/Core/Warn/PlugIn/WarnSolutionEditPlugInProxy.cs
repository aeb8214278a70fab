// Stand-in for the platform's Kingdee.BOS.Core.Warn.PlugIn.WarnSolutionEditPlugInProxy: the alert plan editor's plug-ins.
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Warn.PlugIn
{
    public class WarnSolutionEditPlugInProxy
    {
        public WarnSolutionEditPlugInProxy(List<AbstractWarnSolutionEditPlugIn> plugIns)
        {
            this.PlugIns = plugIns ?? new List<AbstractWarnSolutionEditPlugIn>();
        }

        public List<AbstractWarnSolutionEditPlugIn> PlugIns { get; private set; }
    }
}
