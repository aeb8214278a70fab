namespace Kingdee.BOS.App.Core.DataBase.IndexRebuild
{
    /// <summary>
    /// 主键索引数据重建
    /// </summary>
    public interface IDBRIndex
    {
        /// <summary>
        /// 执行主键索引重建
        /// </summary>
        /// <param name="ctx"></param>
        void Do(Context ctx);
    }
}
