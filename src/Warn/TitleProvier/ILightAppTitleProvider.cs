using Kingdee.BOS.Core.Warn.LlightApp;
namespace Kingdee.BOS.App.Core.Warn.TitleProvier{
    /// <summary>
    /// 预警方案轻应用消息标题提供
    /// </summary>
    public interface ILightAppTitleProvider {
        /// <summary>
        /// Context
        /// </summary>
        Context Context { get; }

        /// <summary>
        /// set context
        /// </summary>
        /// <param name="ctx"></param>
        void SetContext(Context ctx);

        /// <summary>
        /// 获取标题
        /// </summary>
        /// <param name="groupValue"></param>
        /// <returns></returns>
        MessageGroupTitleInfo GetTitleInfo(object groupValue);
    }
}
