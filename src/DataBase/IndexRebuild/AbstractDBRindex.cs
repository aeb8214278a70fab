namespace Kingdee.BOS.App.Core.DataBase.IndexRebuild
{
    /// <summary>
    /// 重建索引基类
    /// </summary>
    public abstract class AbstractDBRindex
    {
        /// <summary>
        /// 批次规模
        /// </summary>
        protected int _Scale = 100;
    }
}
