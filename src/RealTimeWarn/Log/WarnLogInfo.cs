using Kingdee.BOS.Core.RealTimeWarn;
using System;

namespace Kingdee.BOS.App.Core.RealTimeWarn.Log
{
    /// <summary>
    /// 实时预警日志信息
    /// </summary>
    [Serializable]
    public class WarnLogInfo
    {
        /// <summary>
        /// 默认构造函数
        /// </summary>
        public WarnLogInfo()
        {
            this.pkValue = "";
            this.SubSystemId = "";
            this.Description = "";
            this.ObjectTypeId = "";
            this.OperateName = "";
        }

        /// <summary>
        /// 业务数据内码
        /// </summary>
        public string pkValue { get; set; }

        /// <summary>
        /// 执行命令，调用哪个插件事件执行的
        /// </summary>
        public string SubSystemId { get; set; }

        /// <summary>
        /// 日志输出的详细信息，执行调用的命令用
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// 对象类型
        /// </summary>
        public string ObjectTypeId { get; set; }

        /// <summary>
        /// 操作名
        /// </summary>
        public string OperateName { get; set; }
    }
}
