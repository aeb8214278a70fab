/*
 * Declares how to fetch the light-app settings for one warning solution within a context.
 */
using Kingdee.BOS.Core.Warn.LlightApp;

namespace Kingdee.BOS.App.Core.Warn.Parser{
    /// <summary>
    /// 预警轻应用设置提供接口
    /// </summary>
    public interface ILightAppSettingProvider {
        /// <summary>
        /// The solution is identified by its id string.
        /// </summary>
        WarnLightAppSetting GetWarnLightAppSetting(Context context,string warnSoluctionId);

    }
}
