/*
 * Holds one source-to-target field mapping. Callers fill the public setters: target row, target
 * field, map element, properties, formula mode, source-value delegate and computed value.
 * MappingValue then writes MapValue into DataEntity through the target field's dynamic property.
 * Only DataEntity, TargetField and MapValue are read in this class. GetSourceValueFunc takes a
 * mapping, a property and a list of source rows and returns an object.
 */
using Kingdee.BOS.Core.Metadata.ConvertElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.App.Core.Convertible.MappingHelper
{
    internal class MappingField:IMappingField
    {
        /// <summary>
        /// 映射后的数据包
        /// </summary>
        public DynamicObject DataEntity
        {
            protected get;
            set;
        }

        /// <summary>
        /// 目标字段
        /// </summary>
        public Field TargetField
        {
            protected get;
            set;
        }

        public FieldMapElement FieldMap
        {
            get;
            set;
        }
        public DynamicProperty FieldProperty
        {

            get;
            set;

        }

        public Orm.Metadata.DataEntity.DynamicProperty SourceOrgFieldProperty
        {
            get;
            set;
        }

        public DynamicProperty PkFieldProperty
        {

            get;
            set;
        }
        /// <summary>
        /// 计算模式
        /// </summary>
        public GetSourceFieldValue.FormulaMode FormulaMode
        {

            get;
            set;

        }

        /// <summary>
        /// 获取源数据方法
        /// </summary>
        public Func<IMappingField, DynamicProperty, List<DynamicObject>, object> GetSourceValueFunc
        {

            get;
            set;

        }

        /// <summary>
        /// 映射后的值
        /// </summary>
        public object MapValue
        {
            protected get;
            set;
        }

        /// <summary>
        /// Both DataEntity and TargetField must be set before this runs. MappingAttachmentField
        /// calls this base version first, so the raw value is stored before its own file handling.
        /// </summary>
        public virtual void MappingValue()
        {
            this.TargetField.DynamicProperty.SetValue(this.DataEntity, this.MapValue);
        }
    }
}
