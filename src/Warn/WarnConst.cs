namespace Kingdee.BOS.App.Core.Warn
{
    /// <summary>
    /// 监控消息常量类
    /// </summary>
    public class WarnConst
    {
        /// <summary>
        /// 分工单内容字段可容纳的最大字符数
        /// </summary>
        public const int WarnContentMaxLen = 500;


        /// <summary>
        /// 分工单主题字段可容纳的最大字符数
        /// </summary>
        public const int WarnTitleMaxLen = 200;

        /// <summary>
        /// 字符串截断结尾标识
        /// </summary>
        public const string WarnEndStr = @"...";

        /// <summary>
        /// 需要替换的数量
        /// </summary>
        public const int ToReplaceCount = 3;
    }
}
