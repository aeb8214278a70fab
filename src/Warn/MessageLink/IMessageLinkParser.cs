using Kingdee.BOS.Core.Warn.Message;
using Kingdee.BOS.JSON;
using Kingdee.BOS;
namespace Kingdee.BOS.App.Core.Warn.MessageLink
{
    /// <summary>
    /// 消息链接解析器接口
    /// </summary>
    public interface IMessageLinkParser
    {
        /// <summary>
        /// 消息内容是否为链接信息
        /// </summary>
        bool IsLink { get; }

        /// <summary>
        /// 转换链接文本格式，变成显示的样式
        /// </summary>
        /// <param name="contentFomart">原始消息格式</param>
        /// <returns>返回处理格式化后消息</returns>
        string ConvertLinkContentFormat(string contentFomart);

        /// <summary>
        /// 转换链接文本格式，变成显示的样式
        /// </summary>
        /// <param name="contentFomart">原始消息格式</param>
        /// <returns>返回处理格式化后消息</returns>
        LocaleValue ConvertLinkContentFormat(LocaleValue contentFomart);

        /// <summary>
        /// 获取链接内容json
        /// </summary>
        /// <param name="contentFomart">消息格式化</param>
        /// <param name="warnRowData">单据数据行</param>
        /// <returns>链接解析后生成的json对象</returns>
        JSONObject GetLinkJson(string contentFomart, WarnRowData warnRowData);

        /// <summary>
        /// 生成链接消息
        /// </summary>
        /// <param name="content">解析后的消息</param>
        /// <param name="warnRowData">单据数据行</param>
        /// <returns>链接消息</returns>
        string GetLinkContent(string content, WarnRowData warnRowData);

        /// <summary>
        /// 生成链接消息
        /// </summary>
        /// <param name="content">解析后的消息</param>
        /// <param name="warnRowData">单据数据行</param>
        /// <returns>链接消息</returns>
        LocaleValue GetLinkContent(LocaleValue content, WarnRowData warnRowData);
    }
}
