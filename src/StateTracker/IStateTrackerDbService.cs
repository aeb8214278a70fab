using Kingdee.BOS.App.Core.StateTracker.DataEntities;
using System.Collections.Generic;

namespace Kingdee.BOS.App.Core.StateTracker
{
    /// <summary>
    /// 状态追踪的数据库服务接口
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public interface IStateTrackerDbService<T> where T : IDbIdentifier<T>
    {
        /// <summary>
        /// 读取状态追踪工作单的快照数据
        /// </summary>
        /// <param name="sheets">状态追踪工作单集合，快照读取的结果会把相关字段赋值到对象集合上</param>
        ArticulationSheetCollection<T> ReadSnapshot(ArticulationSheetCollection<T> sheets);

        /// <summary>
        /// 读取状态追踪工作单的快照数据
        /// </summary>
        /// <param name="ids">变更对象Id，格式如xxx_666,yyy_555,这样的形式，xxx和yyy是表名，666和555是ID数字</param>
        ArticulationSheetCollection<T> ReadSnapshot(IEnumerable<string> ids);

        /// <summary>
        /// 保存状态追踪的快照数据
        /// </summary>
        /// <param name="sheets">状态追踪工作单集合，这个集合将由VarSchemeService/SnapshotService创建</param>
        void SaveSnapshot(ArticulationSheetCollection<T> sheets);

        /// <summary>
        /// 读取状态追踪记录集合
        /// </summary>
        /// <param name="where">过滤条件</param>
        /// <param name="pars">过滤参数</param>
        /// <returns>状态追踪记录集合</returns>
        /// <remarks>外部函数可以只传入where，不传入pars参数，但是常规查询建议都使用带有pars参数的版本，
        /// 来保证数据库的查询性能（因为SQL包含SQL注入的判断，所以不占用字符串的常量可能会造成这条SQL被拒绝执行，并且数据库的执行计划无法被缓存），这个API是带有pars参数的版本。</remarks>
        StateTrackerRowCollection ReadStateTrackerRows(string where, Dictionary<string, HashSet<T>> pars);

        /// <summary>
        /// 保存状态追踪器双向Id记录到数据库
        /// </summary>
        /// <param name="rows">状态追踪器集合</param>
        void SaveStateTrackerRows(Context ctx, StateTrackerRowCollection rows);
    }
}
