/*
 * Declares a callback that receives a DataTable, and a tracker policy that reports plugin support
 * and holds an integer tracking mode.
 */
using System.Data;

namespace Kingdee.BOS.App.Core
{
    public delegate void FillDt(DataTable dt);

    public interface ITrackPolice
    {
        /// <summary>
        /// 数据追踪器是否支持插件
        /// </summary>
        /// <returns></returns>
        bool SupportPlugin();

        /// <summary>
        /// 追踪方式：-1，全部；0，全关；1，全开；2，启用
        /// </summary>
        int TrackWay { get; set; }

    }
}
