/*
 * Keeps one registered provider type, set to LightAppSettingProvider by the static constructor,
 * and creates a new instance of it on each Create call.
 */
using System;
using System.Linq;

namespace Kingdee.BOS.App.Core.Warn.Parser
{
    using Context = Kingdee.BOS.Context;
    using WarnLightAppSetting = Kingdee.BOS.Core.Warn.LlightApp.WarnLightAppSetting;

    public class LightAppSettingProviderFactory
    {
        private static Type _regsitertype;
        static LightAppSettingProviderFactory()
        {
            Resgiter(typeof(LightAppSettingProvider));
        }

        public static void Resgiter(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("");
            }
            // Registration rejects types that do not implement the interface. A valid call
            // replaces any earlier registration, so the last one wins.
            if (!type.GetInterfaces().Any(c => c == typeof(ILightAppSettingProvider)))
            {
                throw new ArgumentException("provider");
            }
            _regsitertype = type;
        }

        public static ILightAppSettingProvider Create()
        {
            // The instance is created through the type's own assembly by full name, which needs a
            // public parameterless constructor.
            var provider = _regsitertype.Assembly.CreateInstance(_regsitertype.FullName);
            return provider as ILightAppSettingProvider;
        }
    }
}
