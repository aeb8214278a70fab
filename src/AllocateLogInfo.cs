namespace Kingdee.BOS.App.Core
{
    using System;

    /// <summary>
    /// 分摊记录明细结果集
    /// </summary>
    public class AllocateLogInfo
    {
        /// <summary>
        /// 分摊失败的笔数
        /// </summary>
        public int FailCount { get; set; }

        /// <summary>
        /// 分摊成功的笔数
        /// </summary>
        public int SuccessCount { get; set; }

        /// <summary>
        /// 第一次的运行时间
        /// </summary>
        public DateTime FirstRunTime { get; set; }
    }
}
