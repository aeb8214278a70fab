namespace Kingdee.BOS.App.Core.Convertible
{
    /// <summary>
    /// 过滤模式
    /// </summary>
    public enum FilterModel
    {
        /// <summary>
        /// 查询所有相关记录
        /// </summary>
        GetAllRecords,
        /// <summary>
        /// 过滤出关联下推
        /// </summary>
        GetFilterRecords
    }
}
