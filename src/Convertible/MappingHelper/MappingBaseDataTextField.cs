/*
 * Maps into a base-data text field, which holds a text and a base-data reference id. In
 * ToBaseDataText mode, a valid mapped value is written only as text. In the other mode the source
 * must be a base-data text field itself: its text is copied from the first source row's
 * "<key>_Text" property. When the source is in Input mode, the mapped id is written too, but an
 * invalid value skips both writes.
 */
using Kingdee.BOS.Core.Metadata.ConvertElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.App.Core.Convertible.MappingHelper
{
    /// <summary>
    /// 解析基础资料文本字段
    /// </summary>
    class MappingBaseDataTextField : MappingBaseDataField
    {
        /// <summary>
        /// 转换
        /// </summary>
        public override void MappingValue()
        {
            //mapValue为无效值
            bool isNotValidValue = this.MapValue == null || this.MapValue.ToString().Equals("0")
                || string.IsNullOrWhiteSpace(this.MapValue.ToString());
            // Only the text is set in this mode; a null, blank or "0" value writes nothing.
            if (this.FieldMap.ValueConvertMode == ValueConvertMode.ToBaseDataText)
            {
                if (!isNotValidValue)
                {
                    //目标字段文本赋值：mapValue
                    (this.TargetField as BaseDataTextField).TextDynamicProperty.SetValue(this.DataEntity, this.MapValue);
                }
            }
            else
            {
                //使用基础资料文本字段映射源字段，更新目标字段文本和基础资料字段
                //源字段
                var sourceField = this.SourceBusinessInfo.GetField(this.FieldMap.SourceFieldKey);
                var sourceTextField = sourceField as BaseDataTextField;
                if (sourceTextField == null)
                {
                    // Reading the source's _Text property only makes sense for a base-data text
                    // source, so any other field type stops the conversion with a message.
                    throw new KDBusinessException("###", ResManager.LoadKDString("源单映射的字段不是基础资料文本字段，请修改映射关系", "002002000003399", SubSystemType.K3CLOUD));
                }
                // In Input mode an invalid value returns before the text is copied, so the target
                // keeps its current text and id.
                if (BaseDataTextField.Enum_InputModel.Input == (sourceTextField as BaseDataTextField).InputModel)
                {
                    if (isNotValidValue)
                    {
                        return;
                    }
                }
                //源字段得到基础资料文本动态属性，获取映射值并赋值到目标字段文本动态属性
                MapText();
                // For any other input model only the text is carried across and the id is not
                // written.
                if (BaseDataTextField.Enum_InputModel.Input != (sourceTextField as BaseDataTextField).InputModel)
                {
                    return;
                }
                MapRefId();
            }
        }

        private void MapText()
        {
            //源基础资料文本属性名称
            string sourcePropName = this.FieldMap.SourceFieldKey + "_Text";
            // The property name is the source key plus "_Text"; for example key F1 reads F1_Text
            // from the first source row.
            var sourceEntities = this.SourceDataEntities as List<DynamicObject>;
            //源字段得到基础资料文本动态属性，获取映射值并赋值到目标字段文本动态属性
            var mapValue = sourceEntities.FirstOrDefault()[sourcePropName];
            (this.TargetField as BaseDataTextField).TextDynamicProperty.SetValue(this.DataEntity, mapValue);
        }

        private void MapRefId()
        {
            //目标字段赋值基础资料ID
            (this.TargetField as BaseDataTextField).RefIDDynamicProperty.SetValue(this.DataEntity, this.MapValue);
        }
    }
}
