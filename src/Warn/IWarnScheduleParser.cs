using System.Collections.Generic;
using Kingdee.BOS.Core.Warn;
using Kingdee.BOS.Core.Warn.Enums;
namespace Kingdee.BOS.App.Core.Warn
{
    /// <summary>
    /// 提醒解析器
    /// </summary>
    public interface IWarnScheduleParser
    {
        /// <summary>
        /// 上下文对象
        /// </summary>
        Context Context { get; }
        /// <summary>
        /// 设置发送人
        /// </summary>
        /// <param name="userids"></param>
        void SetMessageSendUserIds(List<long> userids);

        /// <summary>
        /// 设置提醒分组执行类型
        /// </summary>
        /// <param name="executeType">分组类型（正常执行、预测单执行）</param>
        void SetWarnExecuteType(WarnEnums.ExecuteType executeType);

        /// <summary>
        /// 提醒执行
        /// </summary>
        /// <param name="warnSchedule">提醒任务</param>
        /// <returns>解析及执行结果</returns>
        WarnParseRunResult ParseExecute(WarnSchedule warnSchedule);
    }
}
