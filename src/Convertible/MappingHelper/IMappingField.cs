using Kingdee.BOS.Core.Metadata.ConvertElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.App.Core.Convertible.MappingHelper
{
    /// <summary>
    /// 映射字段
    /// </summary>
    internal interface IMappingField
    {
        /// <summary>
        /// 数据实体
        /// </summary>
        DynamicObject DataEntity { set; }
        /// <summary>
        /// 目标字段
        /// </summary>
        Field TargetField { set; }
        /// <summary>
        /// 字段映射关系对象
        /// </summary>
        FieldMapElement FieldMap { get; set; }
        /// <summary>
        /// 字段属性对象
        /// </summary>
        DynamicProperty FieldProperty { get; set; }
        /// <summary>
        /// 源组织属性对象
        /// </summary>
        DynamicProperty SourceOrgFieldProperty { get; set; }
        /// <summary>
        /// 字段属性对象
        /// </summary>
        DynamicProperty PkFieldProperty { get; set; }
        /// <summary>
        /// 公式模式
        /// </summary>
        GetSourceFieldValue.FormulaMode FormulaMode { get; set; }
        /// <summary>
        /// 获取源单字段对象
        /// </summary>
        Func<IMappingField, DynamicProperty, List<DynamicObject>, object> GetSourceValueFunc { get; set; }
        /// <summary>
        /// 映射值
        /// </summary>
        object MapValue { set; }
        /// <summary>
        /// 映射字段
        /// </summary>
        void MappingValue();
    }
}
