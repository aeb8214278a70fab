/*
 * Reports rows where a multi-language text field has text in some, but not all, of the languages
 * in use. This applies when the field's MustInputAllMultiLang is set. Validate resolves the entity
 * and field from EntityKey and Validation.FieldKey, then reads each row's value and checks it with
 * CheckAllInput. For each failing row it builds a message by entity kind: header (no row number),
 * sub-entry (parent and child row numbers) or entry (row number), then adds an "E1" error.
 */
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Resource;
using System;
using System.Linq;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core.Validation
{
    public class MustInputAllMultiLangValidator : SingleFieldValidator
    {
        public override void Validate(ExtendedDataEntity[] dataEntities, ValidateContext validateContext, Context ctx)
        {
            if (dataEntities == null) 
            { 
                return; 
            }
            // A warning-level rule (LevelId 1) adds nothing when warnings are ignored.
            if (this.Validation.LevelId == 1 && validateContext.IgnoreWarning)
            {
                return;
            }

            var entity = this.GetEntity(EntityKey, validateContext.BusinessInfo);
            var field = this.GetField(EntityKey, this.Validation.FieldKey, validateContext.BusinessInfo);
            //做判断字段有效性的判断，跳过结果集统计列因为多语言字段知道FieldName就认为是统计列，
            //其他统计列是用加减表达式组合，也不会命中判断，所以这边直接判断是不是统计列
            if (!(field is MultiLangTextField) || string.IsNullOrEmpty(field.FieldName))
            {
                return;
            }
            var vProperty = field.DynamicProperty;

            // A field with no bound property can't be read, so this throws rather than skipping
            // it.
            if (vProperty == null)
            {
                throw new KDBusinessException("????", string.Format(ResManager.LoadKDString("字段{0}的绑定实体属性不能为空！", "002002030002317", SubSystemType.BASE), field.Name));
            }

            if (!(field as MultiLangTextField).MustInputAllMultiLang)
            {
                return;
            }

            bool isValid;
            object value;
            string errMessage;
            foreach (var dataEntity in dataEntities)
            {
                // Rows for which ExceedErrorCount reports the limit of 50 exceeded are skipped,
                // capping how many errors one bill collects.
                if (validateContext.ExceedErrorCount(dataEntity, 50))
                {
                    continue;
                }
                value = vProperty.GetValue(dataEntity.DataEntity);
                isValid = CheckAllInput(field, value);

                if (!isValid)
                {
                    errMessage = string.Empty;
                    #region BuildMessage
                    // The row number defaults to RowIndex + 1. It is replaced by the row's
                    // sequence value when the row object carries the entity's sequence property,
                    // or by SubRowIndex + 1 for a sub-entry field.
                    var prowIndex = dataEntity.RowIndex + 1;
                    if (entity.SeqDynamicProperty != null &&
                        dataEntity.DataEntity.DynamicObjectType.Properties.ContainsKey(entity.SeqDynamicProperty.Name))//当前DataEntity为子单据体
                    {
                        prowIndex = Convert.ToInt32(dataEntity.DataEntity[entity.SeqDynamicProperty.Name]);
                    }
                    else if (field.Entity is SubEntryEntity)//校验字段可能放在子单据体上
                    {
                        prowIndex = dataEntity.SubRowIndex + 1;
                    }
                    if (field.Entity.EntityType == EntityType.ENTITYTYPE_MAINENTITY)
                    {
                        errMessage = string.Format(ResManager.LoadKDString("字段“{0}”所有语言必录, 请填写其它语言。", "002002000008057", SubSystemType.BASE), field.Name);
                    }
                    else if (field.Entity is SubEntryEntity)
                    {
                        // The parent row number defaults to RowIndex + 1. It is replaced by the
                        // parent's sequence value when the parent entity defines a sequence
                        // property and the parent object carries it.
                        var parentRowIndex = dataEntity.RowIndex + 1;                        
                        var subEntryEntity = (entity as SubEntryEntity);
                        var pdataEntity = (dataEntity.DataEntity as DataEntityBase).Parent as DynamicObject;
                        if (subEntryEntity.ParentEntity != null && subEntryEntity.ParentEntity.SeqDynamicProperty != null &&
                         pdataEntity != null && pdataEntity.DynamicObjectType.Properties.ContainsKey(subEntryEntity.ParentEntity.SeqDynamicProperty.Name))
                        {
                            parentRowIndex = Convert.ToInt32(subEntryEntity.ParentEntity.SeqDynamicProperty.GetValue(pdataEntity));
                        }
                        errMessage = string.Format(ResManager.LoadKDString("单据体“{0}”第{1}行分录对应的子单据体“{2}”第{3}行字段“{4}”所有语言必录, 请填写其它语言。", "002002030027223", SubSystemType.BASE), (field.Entity as SubEntryEntity).ParentEntity.Name.ToString(), 
                            parentRowIndex,
                            field.Entity.Name.ToString(), 
                            prowIndex,
                            field.Name);
                    }
                    else
                    {
                        errMessage = string.Format(ResManager.LoadKDString("单据体“{0}”第{1}行字段“{2}”所有语言必录, 请填写其它语言。", "002002030002404", SubSystemType.BASE), field.Entity.Name.ToString(), prowIndex, field.Name);
                    }
                    #endregion
                    // The error is keyed by the row object's "Id" value, written as text.
                    validateContext.AddError(dataEntity.DataEntity, new ValidationErrorInfo(this.Validation.DisplayToFieldKey, dataEntity.DataEntity["Id"].ToString(),
                        dataEntity.DataEntityIndex, dataEntity.RowIndex, "E1", errMessage, field.Name, this.Level));

                }
            }
        }

        /// <summary>
        /// 检查是否所有语言都已录入或都未录入
        /// </summary>
        /// <param name="field"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private bool CheckAllInput(Field field, object value)
        {
            // A null value, a value that isn't a LocaleValue, or no language list counts as valid.
            // Otherwise the value is valid only when all languages or none are filled: with 3
            // languages, 2 filled is invalid, while 0 or 3 are valid. Whitespace-only text counts
            // as not filled.
            if (value != null && value is LocaleValue && Context.UseLanguageIds != null)
            {
                var localeValue = value as LocaleValue;
                var total = Context.UseLanguageIds.Count;
                var count = Context.UseLanguageIds.Where(m => !string.IsNullOrWhiteSpace(localeValue[m])).Count();
                return (total == count || count == 0);
            }

            return true;
        }
    }
}
