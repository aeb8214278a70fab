/*
 * Abstract holder for one entity that is to be adjusted. Subclasses implement Deal and may
 * override ClearUselessFields, which does nothing by default. Callers set the entity, value setter
 * and business info properties, and the results collect in a list created with the object.
 */
using System.Collections.Generic;
using Kingdee.BOS.BusinessEntity.Organizations;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;

namespace Kingdee.BOS.App.Core
{
    /// <summary>
    /// 单据需微调到库存组织的实体分录信息
    /// </summary>
    internal abstract class EntityAllocationInfo
    {
        /// <summary>
        /// 当前实体
        /// </summary>
        public Kingdee.BOS.Core.Metadata.EntityElement.Entity CurEntity { get; set; }
        /// <summary>
        /// 用于获取批量接口取回来的值
        /// </summary>
        public ValueSetter CurSetter { get; set; }

        /// <summary>
        /// 整理仓库，数量，金额字段外的，其它需要清空字段
        /// </summary>
        public virtual void ClearUselessFields()
        {
        }

        /// <summary>
        /// 获取
        /// </summary>
        public List<AllocateInfo> LstAllocateInfo { get { return this._lstAllocateInfo; } }

        /// <summary>
        /// Created with the object, so it is not null at construction. LstAllocateInfo returns this
        /// same list, so callers who add to it change the object's state.
        /// </summary>
        protected List<AllocateInfo> _lstAllocateInfo = new List<AllocateInfo>();

        /// <summary>
        /// 微调
        /// </summary>
        public abstract void Deal();

        public BusinessInfo BusinessInfomation { get; set; }
    }


}
