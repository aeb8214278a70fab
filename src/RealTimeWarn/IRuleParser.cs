namespace Kingdee.BOS.App.Core.RealTimeWarn
{
    /// <summary>
    /// 简单提醒规则解析器接口
    /// </summary>
    public interface IRuleParser
    {
        /// <summary>
        /// 解析提醒规则发送内容
        /// </summary>
        /// <param name="ctx">上下文对象</param>
        /// <param name="warnRuleParseInfo">规则解析信息</param>
        /// <returns>规则解析结果</returns>
        RuleParserResult Parse(Context ctx, WarnRuleParseInfo warnRuleParseInfo);
    }
}
