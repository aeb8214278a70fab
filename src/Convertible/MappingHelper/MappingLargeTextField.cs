/*
 * Extends the base field mapping by copying a large-text tag value from the first source object to
 * the target. The copy happens only when the target field is a LargeTextField and the first source
 * object has a non-blank property named after the mapped property plus "_Tag". The value is then
 * set through the target's TagDynamicProperty on DataEntity. Any unmet condition returns early,
 * leaving only the base mapping in place.
 */
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.App.Core.Convertible.MappingHelper
{
    /// <summary>
    /// 映射大文本字段实体版
    /// </summary>
    class MappingLargeTextField : MappingField
    {
        /// <summary>
        /// 源实体属性
        /// </summary>
        public object SourceDataEntities { protected get; set; }

        public override void MappingValue()
        {
            // Runs first so the ordinary value is mapped even when the tag step returns early.
            base.MappingValue();
            if (!(this.TargetField is LargeTextField))
            {
                return;
            }

            LargeTextField targetField = this.TargetField as LargeTextField;
            if (!(this.SourceDataEntities is List<DynamicObject>) || ((List<DynamicObject>)this.SourceDataEntities).Count == 0)
            {
                return;
            }
            DynamicObject dataEntity = (this.SourceDataEntities as List<DynamicObject>).FirstOrDefault<DynamicObject>();
            if (dataEntity == null)
            {
                return;
            }
            // For example, a property named FNote is looked up as FNote_Tag.
            string name = this.FieldProperty.Name + "_Tag";
            if (!DynamicObjectUtils.Contains(dataEntity, name))
            {
                return;
            }
            object value = dataEntity[name];
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(value))
            {
                return;
            }
            // A value that is not a byte array becomes null through "as", and that null is what
            // gets set.
            byte[] propertyValue = value as byte[];
            targetField.TagDynamicProperty.SetValue(this.DataEntity, propertyValue);
        }
    }
}
