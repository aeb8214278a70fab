/*
 * Maps a decimal source value onto a target field. Simple mapping modes and zero values are set
 * directly through the base mapping. Formula and auto-calculated non-zero values are queued on a
 * batch object with the target field, property, data entity and extended entity, so they are
 * applied later in one batch instead of one by one.
 */
using System;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.App.Core.Convertible.BatchRequest;
using Kingdee.BOS.Core.Metadata.ConvertElement;

namespace Kingdee.BOS.App.Core.Convertible.MappingHelper
{
    class MappingDecimalField : MappingField
    {
        /// <summary>
        /// 数值字段批量赋值对象
        /// </summary>
        public BatchDecimalFieldSetValue BatchRequest { protected get; set; }

        /// <summary>
        /// Only passed into the queued request.
        /// </summary>
        public ExtendedDataEntity ExtEntity { protected get; set; }

        /// <summary>
        /// 将源单值映射到目标单对应字段
        /// </summary>
        public override void MappingValue()
        {
            // A null MapValue converts to 0. A non-numeric string throws before any mode check.
            decimal oldValue = Convert.ToDecimal(MapValue);
            if (FieldMap.ValueConvertMode != ValueConvertMode.Formula
                && FieldMap.ValueConvertMode != ValueConvertMode.AutoCalculate)
            {
                // 简单取数方式按原方式批量赋值
                base.MappingValue();
                return;
            }

            // A zero value takes the direct path, so it is never queued.
            if (oldValue == 0)
            { // 为0数据库自动也是0
                base.MappingValue();
                return;
            }
            // 将赋值放入集合
            DecimalFieldSetValueRequest request = new DecimalFieldSetValueRequest();

            request.DecimalField = TargetField as DecimalField;
            request.property = this.TargetField.DynamicProperty;
            request.DataObject = DataEntity;
            request.OldValue = oldValue;
            request.ExtEntity = ExtEntity;
            // BatchRequest must be set before this runs.
            BatchRequest.RegisterSetValueRequest(request);
        }
    }
}
