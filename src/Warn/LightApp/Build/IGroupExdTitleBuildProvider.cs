using Kingdee.BOS.Core.Warn.LlightApp;

namespace Kingdee.BOS.App.Core.Warn.LightApp.Build
{
    /// <summary>
    /// 分组标题扩展信息生成提供器接口
    /// </summary>
    public interface IGroupExdTitleBuildProvider
    {
        /// <summary>
        /// 获取分组标题扩展信息生成器
        /// </summary>
        /// <param name="model">模式，model =1 正常模式; model = 2 预测单模式</param>
        /// <returns>分组标题扩展信息生成器</returns>
        IGroupExtendTitleBuilder GetBuilder(int model = 1);
    }
}
