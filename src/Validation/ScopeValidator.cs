/*
 * Runs a single-field range check over a batch of data entities and records or clears one error
 * per entity row in the validation context. Validate resolves the configured field and keeps only
 * text, decimal and date-time fields that are bound to a property. It then reads each entity's
 * value and asks the virtual CheckScope whether that value is out of range. Subclasses supply the
 * actual range test and the message wording by overriding CheckScope and the GetErrorMessage
 * overloads, while this base class accepts every value.
 */
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormValidationElement;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Resource;

namespace Kingdee.BOS.App.Core.Validation
{
    /// <summary>
    /// 数据范围校验
    /// </summary>
    public class ScopeValidator : SingleFieldValidator
    {
        /// <summary>
        /// 执行校验
        /// </summary>
        /// <param name="dataEntities"></param>
        /// <param name="validateContext"></param>
        public override void Validate(ExtendedDataEntity[] dataEntities, ValidateContext validateContext, Context ctx)
        {
            // 如果没有数据,直接返回
            if (dataEntities == null)
            {
                return;
            }
            // 如果忽略警告,直接返回
            if (this.Validation.LevelId == 1 && validateContext.IgnoreWarning)
            {
                return;
            }
            // 先获取要校验的实体
            this.GetEntity(this.EntityKey, validateContext.BusinessInfo);

            // 再获取字段
            Field fieldElement = GetField(this.EntityKey, this.Validation.FieldKey, validateContext.BusinessInfo);

            // 检查字段,是否文本、数值或日期字段
            if (!(fieldElement is TextField || fieldElement is DecimalField || fieldElement is DateTimeField))
            {
                // Other field types have no range, so the check ends without recording any error.
                return;
            }

            DynamicProperty propertyInfo;
            // A field with an empty FieldName ends the check silently, whereas a field with a
            // FieldName but no DynamicProperty throws KDBusinessException.
            if (!string.IsNullOrEmpty(fieldElement.FieldName)) {
                // 获取实体属性
                propertyInfo = fieldElement.DynamicProperty;
                // 看看有没有注册
                if (propertyInfo == null)
                    throw new KDBusinessException("????", string.Format(ResManager.LoadKDString("字段{0}的绑定实体属性不能为空！", "002002030002317", SubSystemType.BD, new object[0]), fieldElement.Name));
            }
            else
            {
                return;
            }
          
            // 按照属性遍历实体集合
            DynamicProperty property;
            // The single property resolved above is read from every entity in the batch.
            foreach (ExtendedDataEntity current in dataEntities)
            {
                // Entities for which ExceedErrorCount returns true with a limit of 50 are skipped,
                // so their error lists stop growing.
                if (!validateContext.ExceedErrorCount(current, 50))
                {
                    object propertyValue = propertyInfo.GetValueFast(current.DataEntity);
                    // A true result adds an E1 error carrying the entity's Id (or an empty id when
                    // the type has no Id property) and a row-aware message. A false result removes
                    // any earlier E1 error for this field and row, so a corrected value clears its
                    // stale error on the next run.
                    if (CheckScope(fieldElement, propertyValue))
                        validateContext.AddError(current.DataEntity, new ValidationErrorInfo(this.Validation.DisplayToFieldKey, current.DataEntity.DynamicObjectType.Properties.TryGetValue("Id", out property) ? current.DataEntity["Id"].ToString() : "", current.DataEntityIndex, current.RowIndex, "E1", GetErrorMessage(fieldElement, current.RowIndex), fieldElement.Name, Level));                       
                    else
                        validateContext.RemoveError(current.DataEntity, this.Validation.FieldKey, current.RowIndex, "E1");
                }
            }
        }

        /// <summary>
        /// 比较是否在数据范围超出范围
        /// </summary>
        /// <param name="field">BOS字段对象</param>
        /// <param name="value">值</param>
        /// <returns>超出范围则返回true</returns>
        protected virtual bool CheckScope(Field field, object value)
        {
            // 不是范围字段的一律返回false
            return false;
        }

        /// <summary>
        /// Used for fields outside entry entities and as the fallback from the row overload, with
        /// the bounds inserted as the field returns them.
        /// </summary>
        protected virtual string GetErrorMessage(Field field)
        {
            return string.Format(ResManager.LoadKDString("字段{0}输入超出限定范围[{1}---{2}]", "002002030002407", SubSystemType.BD, new object[0]), field.Name, field.GetMinDataScope(), field.GetMaxDataScope());
        }

        /// <summary>
        /// Entry-entity fields get a message that names the entity and the 1-based row, rowIndex +
        /// 1, while other fields fall back to the field-only message.
        /// </summary>
        protected virtual string GetErrorMessage(Field field, int rowIndex)
        {
            if (field.Entity is Kingdee.BOS.Core.Metadata.EntityElement.EntryEntity)
            {
                return string.Format(ResManager.LoadKDString("单据体实体【{0}】第【{1}】行分录字段{2}输入超出限定范围[{3}---{4}]", "002002000023372", SubSystemType.BD, new object[0]), new object[] { field.Entity.Name, rowIndex + 1, field.Name, field.GetMinDataScope(), field.GetMaxDataScope() });
            }
            else
            {
                return this.GetErrorMessage(field);
            }
        }

    }
}
