/*
 * Picks the value-mapping class used to write a converted field. It first looks up the field's
 * exact runtime type in a static table, then falls back by base type, and finally returns the
 * plain MappingField. The caller receives a fresh instance on every call.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Kingdee.BOS.App.Core.Convertible.BatchRequest;
using Kingdee.BOS.App.Core.Convertible.MappingHelper;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ConvertElement.ServiceArgs;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.App.Data;

namespace Kingdee.BOS.App.Core.Convertible.MappingHelper
{
    class MappingFieldFactory
    {
       /// <summary>
       /// 不同数据类型对应的字段映射类
       /// </summary>
       public static Dictionary<Type, Type> _mappingFields = new Dictionary<Type, Type>
         {
             {typeof(MultiLangTextField), typeof(MappingMultiLangTextField)},
             {typeof(BaseDataField), typeof(MappingBaseDataField)},
             {typeof(AssistantField), typeof(MappingAssistantField)},
             {typeof(ItemClassField), typeof(MappingItemClassField)},
             {typeof(RelatedFlexGroupField), typeof(MappingRelatedFlexGroupField)},
             {typeof(LotField), typeof(MappingLotField)},
             {typeof(BaseDataTextField), typeof(MappingBaseDataTextField)},
             {typeof(DecimalField), typeof(MappingDecimalField)},
             {typeof(LargeTextField), typeof(MappingLargeTextField)},
             {typeof(AttachmentField), typeof(MappingAttachmentField)}
         };
        /// <summary>
        /// 根据字段类型获取对应的字段赋值类。
        /// </summary>
        /// <param name="field"></param>
        /// <returns></returns>
        public static IMappingField GetMappingClass(Field field)
        {
            Type type;
            // The lookup uses the exact runtime type, so a subclass of a listed field type finds
            // no entry here. The field must not be null.
            _mappingFields.TryGetValue(field.GetType(), out type);

            // Unlisted subclasses are caught by these "is" checks in this order: base data,
            // decimal, large text, then large rich text.
            if (field is BaseDataField && type == null)
            {
                return new MappingBaseDataField();
            }

            if (field is DecimalField && type == null)
            {
                return new MappingDecimalField();
            }

            if (field is LargeTextField && type == null)
            {
                return new MappingLargeTextField();
            }

            if (field is LargeRichTextField && type == null)
            {
                return new MappingLargeRichTextField();
            }

            if (type == null)
            {
                return new MappingField();
            }
            // The instance is created through the type's parameterless constructor. The "as" cast
            // yields null if the type does not implement IMappingField.
            return Activator.CreateInstance(type) as IMappingField;
        }
    }
}
