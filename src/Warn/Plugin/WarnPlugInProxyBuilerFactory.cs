/*
 * Creates light app message plug-in instances for a warning solution and wraps them in a
 * WarnLightAppMessagePlugInProxy. CreateWarnLightAppMessagePlugInProxy takes the warning form from
 * the solution's data object business info. CreateWarnMessagePlugIns turns each enabled plug-in
 * entry into an instance, and CreateWarnPlugIns resolves the entry's class name to a type and
 * instantiates it. The factory hands out a new builder on every call.
 */
using global::System;
using global::System.Collections.Generic;
using global::Kingdee.BOS;
using global::Kingdee.BOS.Core.Warn.PlugIn;
using global::Kingdee.BOS.Core.Warn;

namespace Kingdee.BOS.App.Core.Warn.Plugin
{
    /// <summary>
    /// 预警插件
    /// </summary>
    public class WarnPlugInProxyBuiler : IWarnPlugInProxyBuiler
    {
        public WarnPlugInProxyBuiler()
        {
        }


        public virtual WarnLightAppMessagePlugInProxy CreateWarnLightAppMessagePlugInProxy(Context ctx, WarnSoultionData warnSoultionData)
        {
            var metadata = warnSoultionData.DataSourceFormMetadata;
            var warnForm = warnSoultionData.DataObjectBusinessInfo.GetForm() as WarnForm;
            var warnAppMessagePlugIns = CreateWarnMessagePlugIns(warnForm);
            return new WarnLightAppMessagePlugInProxy(warnAppMessagePlugIns);
        }

        public virtual List<IWarnLightAppMessagePlugIn> CreateWarnMessagePlugIns(WarnForm warnForm)
        {
            List<IWarnLightAppMessagePlugIn> plugins = new List<IWarnLightAppMessagePlugIn>();
            foreach (var plugin in warnForm.WarnMsgPlugins)
            {
                // Disabled entries are skipped and never instantiated.
                if (!plugin.IsEnabled)
                {
                    continue;
                }
                var obj = CreateWarnPlugIns<IWarnLightAppMessagePlugIn>(plugin);
                // Only non-null instances are kept in the returned list.
                if (obj != null)
                {
                    plugins.Add(obj);
                }
            }
            return plugins;
        }

        protected virtual T CreateWarnPlugIns<T>(global::Kingdee.BOS.Core.Metadata.FormElement.PlugIn plugin)
        {
            // The type is resolved by class name through TypesContainer. Activator.CreateInstance
            // needs a public parameterless constructor, and the cast throws InvalidCastException
            // if the type does not implement T.
            var type = TypesContainer.GetOrRegister(plugin.ClassName);
            return (T)Activator.CreateInstance(type);
        }

    }

    /// <summary>
    /// 预警插件代理构造工厂
    /// </summary>
    public class WarnPlugInProxyBuilerFactory
    {
        public static IWarnPlugInProxyBuiler DeaultBuiler
        {
            get
            {
                // Each read returns a new builder instance; nothing is cached.
                return WarnPlugInProxyBuilerFactory.Create();
            }
        }

        /// <summary>
        /// 创建预警插件代理构造器
        /// </summary>
        /// <returns></returns>
        public static IWarnPlugInProxyBuiler Create()
        {
            return new WarnPlugInProxyBuiler();
        }
    }

}
