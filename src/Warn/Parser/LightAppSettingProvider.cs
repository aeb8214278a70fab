namespace Kingdee.BOS.App.Core.Warn.Parser
{
    using Context = Context.Context;
    using WarnLightAppSetting = Kingdee.BOS.Core.Warn.LlightApp.WarnLightAppSetting;

    public class LightAppSettingProvider : ILightAppSettingProvider
    {
        public WarnLightAppSetting GetWarnLightAppSetting(Context ctx, string warnSoluctionId)
        {
            return new LightApp.WarnAppSettingService().GetWarnLightAppSettingBySoluctionId(ctx, warnSoluctionId);
        }
    }
}
