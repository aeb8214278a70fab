/*
 * Maps a source value onto a multilingual text target field. When multilingual reading is enabled,
 * the target is multilingual, and the source multilingual field is set and not on a sub-head
 * entity, the mapping is registered with a batch object to fill all languages later. Otherwise
 * MapValue is written once as a single LocaleValue.
 */
using System.Collections.Generic;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ConvertElement;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.App.Core.Convertible.BatchRequest;
using Kingdee.BOS.Core;
namespace Kingdee.BOS.App.Core.Convertible.MappingHelper
{
    internal class MappingMultiLangTextField : MappingField
    {
        /// <summary>
        /// 是否启用多语言取值
        /// </summary>
        public bool IsEabledTakeMultiLang { get; set; }
        /// <summary>
        /// 多语言字段批量赋值对象
        /// </summary>
        public BatchMultiLangSetValue BatchMultiField { protected get; set; }

        /// <summary>
        /// Source rows handed to the batch registration for multilingual reads.
        /// </summary>
        public List<DynamicObject> SourceDataEntities { get; set; }

        public MultiLangTextField SourceMutilField { get; set; }

        /// <summary>
        /// 将源单值映射到目标单对应字段
        /// </summary>
        public override void MappingValue()
        {
            // Fields on a SubHeadEntity always take the single-value path.
            if (IsEabledTakeMultiLang
                && TargetField is MultiLangTextField
                && SourceMutilField != null
                && SourceMutilField != null
                && !(SourceMutilField.Entity is SubHeadEntity))
            {
                // 多语言字段延时实现
                BatchMultiField.RegisterField(SourceMutilField, SourceDataEntities, 
                    TargetField as MultiLangTextField, DataEntity);
            }
            else
            {
                // A null value leaves the target untouched.
                if (MapValue == null)
                {
                    return;
                }
                // Only the value's string form is stored, wrapped in a LocaleValue.
                LocaleValue locValue = new LocaleValue(MapValue.ToString());
                this.TargetField.DynamicProperty.SetValue(DataEntity, locValue);
            }
        }
    }
}
