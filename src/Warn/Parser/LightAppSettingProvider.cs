/*
 * Supplies the default light-app setting lookup by asking WarnAppSettingService for the setting
 * that belongs to the given scheme ID.
 */
namespace Kingdee.BOS.App.Core.Warn.Parser
{
    using Context = Kingdee.BOS.Context;
    using WarnLightAppSetting = Kingdee.BOS.Core.Warn.LlightApp.WarnLightAppSetting;

    public class LightAppSettingProvider : ILightAppSettingProvider
    {
        public WarnLightAppSetting GetWarnLightAppSetting(Context ctx, string warnSoluctionId)
        {
            return new LightApp.WarnAppSettingService().GetWarnLightAppSettingBySoluctionId(ctx, warnSoluctionId);
        }
    }
}
