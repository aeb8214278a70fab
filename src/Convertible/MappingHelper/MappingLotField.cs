/*
 * Maps a lot (batch number) value onto a target lot field. Empty, blank or "0" values are skipped.
 * In formula mode only the lot text is written, from the formula result. Otherwise the text is
 * copied from the source lot field's companion "_Text" property, and MapValue is written as the
 * lot reference id.
 */
using System;
using System.Linq;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.ConvertElement;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Core.Metadata;
using System.Collections.Generic;

namespace Kingdee.BOS.App.Core.Convertible.MappingHelper
{
    /// <summary>
    /// 批次字段用于映射批次类型
    /// </summary>
    internal class MappingLotField : MappingBaseDataField
    {
        /// <summary>
        /// 将源单值映射到目标单对应字段
        /// </summary>
        public override void MappingValue()
        {
            // A blank value or "0" counts as no lot, and the target is left unchanged.
            if (MapValue == null || MapValue.ToString().Equals("0") || string.IsNullOrWhiteSpace(MapValue.ToString()))
            {
                return;
            }
            bool useFormla = false;
            if (this.FieldMap.ValueConvertMode == ValueConvertMode.Formula)
            {
                useFormla = true;
            }
            // 映射批次Text
            this.MapLotText(useFormla);

            // Formula results are treated as lot text only, so no reference id is written.
            if (!useFormla)
            {
                // 映射批次
                this.MapLotRefId();
            }
        }

        /// <summary>
        ///  映射批次Text字段
        /// </summary>
        private void MapLotText(bool useFormla)
        {
            if (useFormla)
            {
                ((LotField)this.TargetField).TextDynamicProperty.SetValue(DataEntity, MapValue);
            }
            else
            {
                // A non-lot source field stops the conversion with a localized business exception.
                Field sourceField = this.SourceBusinessInfo.GetField(FieldMap.SourceFieldKey);
                if (!(sourceField is LotField))
                {
                    throw new KDBusinessException("###", ResManager.LoadKDString("源单映射的字段不是批次字段，请修改映射关系", "002002030001831", SubSystemType.BOS));
                }
                // The text comes from the first source row only, from the property named after the
                // source lot field key plus "_Text". This needs SourceDataEntities to be a
                // non-empty List<DynamicObject>.
                String lotTextPropName = ((LotField)sourceField).Key + "_Text";
                List<DynamicObject> srcEntities = (SourceDataEntities as List<DynamicObject>);
                object value = srcEntities.FirstOrDefault()[lotTextPropName];
                ((LotField)this.TargetField).TextDynamicProperty.SetValue(DataEntity, value);
            }

        }

        /// <summary>
        /// MapValue is written as the lot's reference id.
        /// </summary>
        private void MapLotRefId()
        {
            ((BaseDataField)(LotField)this.TargetField).RefIDDynamicProperty.SetValue(this.DataEntity, MapValue);
        }
    }
}
