/*
 * Holds a list of row objects and a destination organization id; its Deal override does nothing,
 * so processing it through the allocation collection changes no data and adds no allocation
 * records of its own.
 */
using System.Collections.Generic;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.App.Core
{
    /// <summary>
    /// 需要清空的字段
    /// </summary>
    internal class EntityAllcationClearInfo : EntityAllocationInfo
    {
        /// <summary>
        /// 需要清空的字段
        /// </summary>
        public List<DynamicObject> ClearList
        {
            get
            {
                return this._clearList;
            }
        }

        /// <summary>
        /// 目的组织
        /// </summary>
        public long DestOrgId
        {
            get;
            set;
        }

        public override void Deal()
        {
            //暂时没有需要清空的字段
        }

        private List<DynamicObject> _clearList = new List<DynamicObject>();
    }
}
