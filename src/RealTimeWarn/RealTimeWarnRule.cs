namespace Kingdee.BOS.App.Core.RealTimeWarn
{
    using System.Collections.Generic;
    using Kingdee.BOS.Core.Metadata;
    using Kingdee.BOS.Core.RealTimeWarn;

    /// <summary>
    /// 实时预警规则。此规则来自与实时预警设置。
    /// </summary>
    public class RealTimeWarnRule
    {
        /// <summary>
        /// 预警规则标识
        /// </summary>
        public string RuleId { get; set; }

        /// <summary>
        /// 预警方案标识
        /// </summary>
        public string SolutionId { get; set; }

        /// <summary>
        /// 预警方案编码
        /// </summary>
        public string SolutionNo { get; set; }

        /// <summary>
        /// 预警方案名称
        /// </summary>
        public string SolutionName { get; set; }

        /// <summary>
        /// 预警消息模板
        /// </summary>
        public List<WarnMessageTemplate> WarnMessageTemplates { get; set; }

        /// <summary>
        /// 预警操作标识集合。如果是一个规则匹中多种操作的情况时，此属性多值。普通只有一个操作标识。
        /// </summary>
        public List<string> OperationCodes { get; set; }

        /// <summary>
        /// 操作事件
        /// </summary>
        public WarnOperationEvent OperationEvent { get; set; }

        /// <summary>
        /// 预警级别
        /// </summary>
        public string Level { get; set; }

        /// <summary>
        /// 预警规则名称
        /// </summary>
        public string RuleName { get; set; }
    }
}
