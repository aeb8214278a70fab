namespace Kingdee.BOS.App.Core.RealTimeWarn
{
    /// <summary>
    /// 实时提醒解析器类型
    /// </summary>
    public enum WarnParserType
    {
        /// <summary>
        /// 普通模式
        /// </summary>
        Normal = 1,
        /// <summary>
        /// SaveList批模式
        /// </summary>
        Batch = 2
    }
}
