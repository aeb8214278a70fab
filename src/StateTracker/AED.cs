using Kingdee.BOS.Collections.Generic;
using System;

namespace Kingdee.BOS.App.Core.StateTracker
{
    /// <summary>
    /// 用于保存 添加（Add）/修改（Edit）/删除（Delete） 的集合
    /// </summary>
    public sealed class AED<M>
    {
        /// <summary>
        /// 添加（Add）操作的集合
        /// </summary>
        public ForWriteList<M> AddList = new ForWriteList<M>();

        /// <summary>
        /// 修改（Edit）操作的集合，使用 Tuple.元素1 保存 前值，使用 Tuple.元素2 保存 后值
        /// </summary>
        public ForWriteList<Tuple<M, M>> EditList = new ForWriteList<Tuple<M, M>>();

        /// <summary>
        /// 删除（Delete）操作的集合
        /// </summary>
        public ForWriteList<M> DeleteList = new ForWriteList<M>();
    }
}
