using Kingdee.BOS.Core.Metadata.StateTracker;

namespace Kingdee.BOS.App.Core.StateTracker.DataEntities
{
    /// <summary>
    /// 数据库标识接口
    /// </summary>
    public interface IDbIdentifier<T> where T : IDbIdentifier<T>
    {
        /// <summary>
        /// 表id
        /// </summary>
        int TableId { get; set; }

        /// <summary>
        /// id
        /// </summary>
        string Id { get; set; }

        /// <summary>
        /// 生成一个新的DbIdentifier
        /// </summary>
        /// <param name="dt">Id类型</param>
        /// <returns>DbIdentifier对象</returns>
        DbIdentifier Create(DbIdentifierType dt);

        /// <summary>
        /// int[tableId] + '_' + id
        /// </summary>
        string CId { get; }

        /// <summary>
        /// 对比两个序列化对象是否相等，自己写Equals，绕过反射和IO序列化比较，提高效率
        /// </summary>
        /// <param name="obj">要进行比较的对象</param>
        /// <returns>true，两个对象相同</returns>
        bool Equals(T obj);

        /// <summary>
        /// 克隆自己
        /// </summary>
        /// <returns>克隆后的对象</returns>
        T Clone();
    }
}
