/*
 * Declares a builder that makes light-app message plug-in proxies from warning solution data.
 */
using Kingdee.BOS.Core.Warn;
using Kingdee.BOS.Core.Warn.PlugIn;

namespace Kingdee.BOS.App.Core.Warn.Plugin{
    public interface IWarnPlugInProxyBuiler{
        /// <summary>
        /// Takes both the context and the solution data.
        /// </summary>
        WarnLightAppMessagePlugInProxy CreateWarnLightAppMessagePlugInProxy(Context ctx,WarnSoultionData warnSoultionData);
    }
}
