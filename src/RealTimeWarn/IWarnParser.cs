namespace Kingdee.BOS.App.Core.RealTimeWarn
{
    /// <summary>
    /// 实时提醒解析器接口
    /// </summary>
    public interface IWarnParser
    {
        /// <summary>
        /// 解析实时提醒数据
        /// </summary>
        /// <param name="ctx">上下文对象</param>
        /// <param name="warnParseInfo">提醒解析参数</param>
        /// <returns>解析结果</returns>
        WarnParseResult Parse(Context ctx, WarnParseInfo warnParseInfo);
    }
}
