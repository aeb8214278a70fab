namespace Kingdee.BOS.App.Core.StateTracker
{
    /// <summary>
    /// 操作类型
    /// </summary>
    public enum WriteBackOpType
    {
        /// <summary>
        /// 保存操作
        /// </summary>
        Save,

        /// <summary>
        /// 删除操作
        /// </summary>
        Delete,
        
        /// <summary>
        /// 审核操作
        /// </summary>
        Audit,

        /// <summary>
        /// 反审核操作
        /// </summary>
        UnAudit,
    }
}
