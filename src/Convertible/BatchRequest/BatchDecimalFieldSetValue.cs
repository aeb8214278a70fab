/*
 * Rounds decimal field values in a batch: requests are queued through RegisterSetValueRequest,
 * then SetDecimalScale works out each field's scale and rounding mode, rounds OldValue and writes
 * the result back through the request. Quantity, price and amount fields take their scale from the
 * base-data record their control field points to, read under the keys FPrecision, FPriceDigits or
 * FAmountDigits. Their rounding code comes from the field itself or from that record's RoundType
 * property. Other decimal fields use their own FieldScale. When a quantity field sits in a
 * sub-header and its control field sits in the header, the header record is found in
 * TargetExtendedDataEntities by DataEntityIndex, so that property and BusinessInfo must be set
 * before SetDecimalScale runs.
 */
using Kingdee.BOS;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.BusinessPolicyModel;
using Kingdee.BOS.Core.DependencyRules;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.App.Core.Convertible.BatchRequest
{   
    /// <summary>
    /// 批量设置数量类型字段的值
    /// </summary>
    internal class BatchDecimalFieldSetValue
    {
        /// <summary>
        /// Filled only by RegisterSetValueRequest and walked in insertion order by SetDecimalScale;
        /// nothing shown removes entries, so a second SetDecimalScale call rounds and writes every
        /// request again.
        /// </summary>
        private List<DecimalFieldSetValueRequest> _requests;

        /// <summary>
        /// Used to build the BOSDynamicRow that reads a control field's value from the active row.
        /// </summary>
        public BusinessInfo BusinessInfo { get; set; }

        /// <summary>
        /// 目标对象，控制字段在单据头时，通过 DataEntityIndex 查找对应的数据实体
        /// </summary>
        [OutputProperty]
        [InputProperty]
        public ExtendedDataEntitySet TargetExtendedDataEntities { get; set; }

        public BatchDecimalFieldSetValue()
        {
            this._requests = new List<DecimalFieldSetValueRequest>();
        }

        public void RegisterSetValueRequest(DecimalFieldSetValueRequest request)
        {
            // Null is rejected here, at registration, instead of failing part way through
            // SetDecimalScale after earlier requests have already been written.
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            this._requests.Add(request);
        }

        public void SetDecimalScale()
        {
            foreach (var request in this._requests)
            {
                // Only an initial value; GetFieldScale always assigns the out parameter.
                var roundMode = RoundMode.四舍五入;
                var scale = this.GetFieldScale(request.DataObject, request.DecimalField, out roundMode, request.ExtEntity);
                //按指定精度舍入
                var newValue = MathUtil.Round(request.OldValue, scale, roundMode);
                request.NewValue = newValue;
                // The property value changes only here, after rounding, so the host object never
                // holds an unrounded intermediate.
                request.SetValue();
            }
        }

        /// <summary>
        /// 获取指定字段的精度（动态模型需要通过此规则获取）
        /// </summary>
        private int GetFieldScale(DynamicObject activeRow,DecimalField decimalField, out RoundMode roundMode,ExtendedDataEntity ExtEntity)
        {
            // A null field yields scale 0 with half-up rounding.
            roundMode = RoundMode.四舍五入;
            if (decimalField == null)
            {
                return 0;
            }
            var fieldScale = 0;
            // Code 1 is the default and means 四舍五入. Only 2, 3 and 4 select another mode in the
            // switch below, so 0 or any unknown code also ends up as 四舍五入.
            var iRoundMode = 1;
            if (decimalField is QtyField) //数量质量字段
            {
                fieldScale = this.GetQtyEtcFieldScale(activeRow, decimalField, "FPrecision", "RoundType", out iRoundMode, ExtEntity);
            }
            else if (decimalField is PriceField) //价格
            {
                fieldScale = this.GetQtyEtcFieldScale(activeRow, decimalField, "FPriceDigits", "RoundType", out iRoundMode, ExtEntity);
            }
            else if (decimalField is AmountField) //金额
            {
                fieldScale = this.GetQtyEtcFieldScale(activeRow, decimalField, "FAmountDigits", "RoundType", out iRoundMode, ExtEntity);
            }
            else if (decimalField != null)
            {
                fieldScale = decimalField.FieldScale;
            }
            //舍入规则
            switch (iRoundMode)
            {
                case 2:
                    roundMode = RoundMode.向上;
                    break;
                case 3:
                    roundMode = RoundMode.向下;
                    break;
                case 4:
                    roundMode = RoundMode.四舍六入五单双;
                    break;
                default:
                    roundMode = RoundMode.四舍五入;
                    break;
            }
            return fieldScale;
        }

        private int GetQtyEtcFieldScale(DynamicObject activeRow, Field qtyField, string scaleFieldKey, string roundPropName, out int roundType, ExtendedDataEntity ExtEntity)
        {
            BaseDataField controlField = null;
            // Stays 1 when there is no control record or no usable rounding value.
            roundType = 1; //缺省全舍入
            DynamicObject controlFieldDataObject = this.GetControlFieldDataObject(activeRow, qtyField, ref controlField, ExtEntity);
            // If there is no base-data control field or no referenced record, the field's own
            // FieldScale is used and roundType stays 1.
            if (controlFieldDataObject == null)
            {
                return (qtyField as DecimalField).FieldScale;
            }
            var customProp = (DynamicProperty)null;
            // customProp stays null when the control record's type has no property with this name.
            controlFieldDataObject.DynamicObjectType.Properties.TryGetValue(roundPropName, out customProp);
            //先取系统的精度控制，如果不可以那再取客户化属性
            if (qtyField is QtyField)
            {
                // For quantity fields the field's own RoundType wins; only a value of 0 falls back
                // to the record's property. Example: field RoundType 0 and a record value of "3"
                // give 3, which maps to 向下.
                roundType = (qtyField as QtyField).RoundType;
                if (roundType == 0 && customProp != null)
                {
                    string roundTmp = customProp.GetValue<string>(controlFieldDataObject);
                    if (!string.IsNullOrWhiteSpace(roundTmp))
                    {
                        // Convert.ToInt32 throws FormatException if the stored text is not
                        // numeric.
                        roundType = Convert.ToInt32(roundTmp);
                    }
                }
            }
            else //价格和金额系统直接取客户化的属性
            {
                if (customProp != null)
                {
                    string roundTmp = customProp.GetValue<string>(controlFieldDataObject);
                    if (!string.IsNullOrWhiteSpace(roundTmp))
                    {
                        roundType = Convert.ToInt32(roundTmp);
                    }
                }
            }
            // controlField is non-null here, because GetControlFieldDataObject returns null
            // whenever it is null. Convert.ToInt32 turns a null property value into scale 0.
            return Convert.ToInt32(controlField.GetRefPropertyValue(controlFieldDataObject, scaleFieldKey));
        }

        private DynamicObject GetControlFieldDataObject(DynamicObject activeRowObj, Field qtyField, ref BaseDataField controlField,ExtendedDataEntity ExtEntity)
        {
            // The ref parameter is assigned before any return, so the caller sees the control
            // field even when no record is found.
            controlField = qtyField.ControlField as BaseDataField;
            if (controlField == null)
            {
                return null;
            }
            //若数量字段在子单据头，控制字段在单据头，则需要从单据头取值
            if (qtyField.Entity is SubHeadEntity && controlField.Entity is HeadEntity)
            {
                return this.GetControlFieldDataObject(controlField, ExtEntity);

            }
            // In every other case the control field is read from the row of the quantity field's
            // own entity.
            BOSDynamicRow bOsDynamicRow = new BOSDynamicRow(activeRowObj, qtyField.EntityKey, this.BusinessInfo);
            dynamic fieldValue = bOsDynamicRow.GetFieldValue(controlField.Key);
            if (fieldValue == null)
            {
                return null;
            }
            // The value is dynamic; the result is null when ActiveObject is not a DynamicObject.
            return fieldValue.ActiveObject as DynamicObject;
        }

        private DynamicObject GetControlFieldDataObject(BaseDataField controlField, ExtendedDataEntity ExtEntity)
        {

            // Gathers the extended entities of the entity that owns the control field.
            var qtyEntities = this.TargetExtendedDataEntities.FindByEntityKey(controlField.EntityKey);
            if (qtyEntities == null || !qtyEntities.Any())
            {
                return null;
            }
            // Matching on DataEntityIndex makes each target bill use its own header, not the first
            // one in the set.
            var exEntity = qtyEntities.FirstOrDefault(p => p.DataEntityIndex == ExtEntity.DataEntityIndex);
            if (exEntity.DataEntity == null)
            {
                return null;
            }
            var value = controlField.DynamicProperty.GetValue(exEntity.DataEntity);
            return value as DynamicObject;
        }
    }

}
