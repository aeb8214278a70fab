/*
 * Removes from TargetCollection every row whose Id, as a string, is not in RetainIds, so an empty
 * RetainIds removes all rows.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.App.Core
{
    /// <summary>
    /// 实体删除反写信息
    /// </summary>
    internal class EntityAllcationDelInfo : EntityAllocationInfo
    {
        /// <summary>
        /// 保留的Id
        /// </summary>
        public HashSet<string> RetainIds
        {
            get
            {
                return this._retainIds;
            }
        }

        /// <summary>
        /// 反写目标集合
        /// </summary>
        public DynamicObjectCollection TargetCollection
        {
            get;
            set;
        }

        /// <summary>
        /// Rows are gathered first and removed afterwards, because removing inside the first loop
        /// would change the collection while it is being enumerated.
        /// </summary>
        public override void Deal()
        {
            List<DynamicObject> toRemove = new List<DynamicObject>();
            foreach (DynamicObject obj in this.TargetCollection)
            {
                // Ids compare as strings, so a retained value must match Convert.ToString of the
                // row's Id exactly.
                if (!this._retainIds.Contains(obj["Id"] == null ? string.Empty : Convert.ToString(obj["Id"])))
                {
                    toRemove.Add(obj);
                }
            }
            foreach (DynamicObject rm in toRemove)
            {
                this.TargetCollection.Remove(rm);
            }
        }

        private HashSet<string> _retainIds = new HashSet<string>();
    }
}
