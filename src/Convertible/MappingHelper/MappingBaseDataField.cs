/*
 * Writes a mapped base-data value into the target bill's base-data field during conversion, in one
 * of three ways. When the map asks to split undistributed data, and the target is multi-org base
 * data whose source id is set but whose mapped value is empty, it registers a set-value request
 * with batchRequest instead of writing. When the mapped value is null, blank or "0", it writes
 * that value as the reference id and clears the referenced object. Otherwise it writes the id,
 * replacing it with null when the first source entity's document status is not "C" or its forbid
 * status is not "A".
 */
using System;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ConvertElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.App.Core.Convertible.BatchRequest;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core.Convertible.MappingHelper
{
    /// <summary>
    /// 映射基础资料字段
    /// </summary>
    class MappingBaseDataField : MappingField, IMappingBaseDataField
    {
        /// <summary>
        /// 日志代码
        /// </summary>
        private const string LOGCODE = "MappingHelper.MappingBaseDataField";

        /// <summary>
        /// 当前上下文
        /// </summary>
        public Context Context { protected get; set; }

        /// <summary>
        /// 源业务对象信息
        /// </summary>
        public BusinessInfo SourceBusinessInfo { protected get; set; }

        /// <summary>
        /// 目标业务对象信息
        /// </summary>
        public BusinessInfo TargetBusinessInfo { protected get; set; }

        /// <summary>
        /// 源业务对象数据集
        /// </summary>
        public object SourceDataEntities { protected get; set; }

        /// <summary>
        /// 按货主分单批次信息对象
        /// </summary>
        public BatchOrgSeprFieldSetValue batchRequest { protected get; set; }

        /// <summary>
        /// 源单映射后物料ID
        /// </summary>
        public object SourceOrgBDId { get; set; }

        /// <summary>
        /// 生命周期状态
        /// </summary>
        public DynamicProperty DocumentProperty { get; set; }

        /// <summary>
        /// 禁用状态
        /// </summary>
        public DynamicProperty ForbidProperty { get; set; }

        /// <summary>
        /// 源目标字段
        /// </summary>
        public Dictionary<string, string> DicFieldAlias  { get; set; }

        /// <summary>
        /// 映射字段值
        /// </summary>
        public override void MappingValue()
        {
            // With no field map there is no value to apply here, so the field keeps whatever
            // default conversion gives it.
            if (null == this.FieldMap)
            {
                // 如果获取不到映射关系，将执行默认的值转化
                return;
            }
            // 来源单据无货主即按照货主规则自动转单（创建批次）
            if (FieldMap.BreakForNoDistribute
                && HadNotDist())
            {
                // The request carries the target field, the source base-data id and the target
                // row, so the batch can set the value later for this row.
                var request = new OrgSeprFieldSetValueRequest();
                request.Field = this.TargetField as BaseDataField;
                // HadNotDist has already ensured SourceOrgBDId is non-null, non-blank and not "0"
                // before this conversion.
                request.SourceRefId = Convert.ToInt64(SourceOrgBDId);
                request.EntityObject = this.DataEntity;
                // In this branch a batch object is required; without one the value could be
                // neither set nor deferred.
                if (batchRequest == null)
                {
                    throw new KDException(LOGCODE, "batchRequest is null");
                }

                // 注册设置字段值请求
                batchRequest.RegisterSetValueRequest(request);
                return;
            }
            string mapValue = ObjectUtils.Object2String(this.MapValue);
            BaseDataField targetBaseDataField;
            #region 无源单主键值也需要将目标单字段值处理为空
            // Example: MapValue 0 becomes "0" and null becomes null or blank, so both reach this
            // branch.
            if (mapValue == "0" || string.IsNullOrWhiteSpace(mapValue))
            {
                targetBaseDataField = this.TargetField as BaseDataField;
                if (targetBaseDataField == null)
                {
                    throw new KDException(LOGCODE, "TargetField is not BaseDataField");
                }

                // The raw empty value goes into the id property, and the object property is then
                // set to null, so no referenced object from an earlier value remains on the row.
                targetBaseDataField.RefIDDynamicProperty.SetValue(this.DataEntity, this.MapValue);
                
                targetBaseDataField.DynamicProperty.SetValue(this.DataEntity, null);
                
                return;
            }
            #endregion

            var targetValue = this.MapValue;
            #region 额外属性的处理
            // The status checks run only when a lifecycle or forbid property was supplied.
            if (DocumentProperty != null || ForbidProperty != null)
            {
                // The statuses are read only from the first source row, and the rows must be a
                // List<DynamicObject>.
                var sourceEntities = this.SourceDataEntities as List<DynamicObject>;
                if (sourceEntities == null)
                {
                    throw new KDException(LOGCODE, "SourceDataEntities is not List<DynamicObject>");
                }
                var sourceEntity = sourceEntities.FirstOrDefault();
                if (DocumentProperty != null)
                {
                    var documentStatus = Convert.ToString(DocumentProperty.GetValueFast(sourceEntity));
                    // A blank status keeps the value; any other status than C, ignoring case,
                    // clears it, so for example "B" writes null.
                    if (!string.IsNullOrWhiteSpace(documentStatus) && !documentStatus.EqualsIgnoreCase("C"))
                    {
                        targetValue = null;
                    }
                }
                if (ForbidProperty != null)
                {
                    var forbidStatus = Convert.ToString(ForbidProperty.GetValueFast(sourceEntity));
                    // Same rule for the forbid status with "A": a non-blank value other than A
                    // clears the id.
                    if (!string.IsNullOrWhiteSpace(forbidStatus) && !forbidStatus.EqualsIgnoreCase("A"))
                    {
                        targetValue = null;
                    }
                }
            }
            #endregion
            ((BaseDataField)this.TargetField).RefIDDynamicProperty.SetValue(this.DataEntity, targetValue);
        }

        /// <summary>
        /// 获取查找对象
        /// </summary>
        /// <returns></returns>
        protected virtual LookUpObject GetLookUpObject()
        {
            // A virtual hook that returns the lookup object of the target field read as a
            // BaseDataField.
            var field = this.TargetField as BaseDataField;
            return field.LookUpObject;
        }

        /// <summary>
        /// 获取Ref ID动态属性
        /// </summary>
        protected virtual DynamicProperty GetRefIDDynamicProperty(Field field)
        {
            var baseDataField = this.TargetField as BaseDataField;
            return baseDataField.RefIDDynamicProperty;
        }

        /// <summary>
        /// 获取目标字段类型
        /// </summary>
        public virtual DynamicObjectType GetDynamicObjectType(Field targetField)
        {
            // Returns the referenced form's object type of the given field read as a
            // BaseDataField.
            var field = targetField as BaseDataField;
            return field.RefFormDynamicObjectType;
        }

        /// <summary>
        /// 源单有值而映射后的多组织基础资料无值（未分配）
        /// </summary>
        private bool HadNotDist()
        {
            // Only multi-org base-data fields can be undistributed, so other fields never take the
            // batch path.
            if (!ConvertHelper.IsMultiOrgBDField(this.Context, this.TargetField as BaseDataField))
            {
                return false;
            }
            // A source id that is null, blank or "0" means the source had no value, so there is
            // nothing to split.
            if (SourceOrgBDId == null || SourceOrgBDId.ToString().Equals("0")
                || string.IsNullOrWhiteSpace(SourceOrgBDId.ToString()))
            {
                return false;
            }
            // True when the source has an id, for example 5001, but the mapped value is null,
            // blank or "0".
            return this.MapValue == null || this.MapValue.ToString().Equals("0")
                || string.IsNullOrWhiteSpace(this.MapValue.ToString());
        }
    }
}
