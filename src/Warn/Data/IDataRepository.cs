namespace Kingdee.BOS.App.Core.Warn.Data
{
    /// <summary>
    /// 数据处理者接口
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public interface IDataRepository<T>
    {
        /// <summary>
        /// 数量
        /// </summary>
        int Count { get; }

        /// <summary>
        /// 增加数据
        /// </summary>
        /// <param name="t">数据</param>
        void Add(T t);

        /// <summary>
        /// 保存
        /// </summary>
        void Save();

    }
}
