// Stand-in for the platform's Kingdee.BOS.Core.Warn.PlugIn.IWarnLightAppMessagePlugIn: a plug-in that processes light-app alert messages.
using Kingdee.BOS.Core.Warn.PlugIn.Args;

namespace Kingdee.BOS.Core.Warn.PlugIn
{
    public interface IWarnLightAppMessagePlugIn
    {
        void BeforeProcessWarnMessage(BeforeProcessLightAppMessageEventArgs e);

        void OnProcessWarnMessage(ProcessLightAppMessageEventArgs e);

        void AfterProcessLigthAppWarnMessage(AfterProcessLightAppMessageEventArgs e);
    }
}
