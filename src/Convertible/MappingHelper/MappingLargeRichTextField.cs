/*
 * Extends the base field mapping for large rich-text target fields. After the ordinary value is
 * mapped, it reads the companion "_Tag" value from the first source entry row and writes it into
 * the target field's tag property on the current target entity. Each guard returns early and
 * leaves only the base mapping in place.
 */
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Util;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.App.Core.Convertible.MappingHelper
{
    /// <summary>
    /// 大富文本字段映射（同时写入Tag值）
    /// </summary>
    internal class MappingLargeRichTextField : MappingField
    {
        /// <summary>
        /// 来源单据体数据包
        /// </summary>
        public object SourceDataEntities { protected get; set; }

        public override void MappingValue()
        {
            base.MappingValue();
            if (this.FieldProperty == null) return;
            LargeRichTextField largeTextField = this.TargetField as LargeRichTextField;
            if (largeTextField == null) return;
            var dyanmicObjects = SourceDataEntities as List<DynamicObject>;
            if (dyanmicObjects == null || dyanmicObjects.Count == 0) return;
            // Only the first row's tag is used, even when several source rows are supplied.
            var dyanmicObject = dyanmicObjects.FirstOrDefault();
            if (dyanmicObject == null) return;
            string propertyName = this.FieldProperty.Name+"_Tag";
            if (!DynamicObjectUtils.Contains(dyanmicObject, propertyName)) return;
            var val = dyanmicObject[propertyName];
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(val))return;
            // A value that is not a byte array becomes null here and is written as null.
            byte[] deSerializeValue = val as byte[];
            largeTextField.TagDynamicProperty.SetValue(this.DataEntity, deSerializeValue);
        }
    }
}
