/*
 * Checks that one configured field is filled in on every incoming row and reports error E1 with a
 * message that says where the empty value is. Validate resolves the entity and field from
 * EntityKey and Validation.FieldKey, then calls IsEmpty for each row. IsEmpty picks the stored
 * property that carries the value for the field's kind, and decides what counts as empty from that
 * property's type. Messages differ for header fields, entry fields and sub-entry fields.
 */
using System;
using Kingdee.BOS;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Metadata;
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
    public class RequiredValidator : SingleFieldValidator
    {
        public override void Validate(ExtendedDataEntity[] dataEntities, ValidateContext validateContext, Context ctx)
        {
            //要进行必填校验，必须传入校验上下文对象，从中拿到相关元数据
            if (dataEntities == null)
            {
                // Null input or a null context produces no errors.
                return;
            }
            if (validateContext == null)
            {
                return;
            }
            //检查错误的时候，没有检查警告
            if (Validation.LevelId == (int)ErrorLevel.Warning && validateContext.IgnoreWarning)
            {
                return;
            }
            Entity entity = GetEntity(EntityKey, validateContext.BusinessInfo);
            Field validateField = GetField(EntityKey, Validation.FieldKey, validateContext.BusinessInfo);
            // A field key that cannot be resolved is a configuration error, so the whole
            // validation throws.
            if (validateField == null)
            {
                throw new Kingdee.BOS.KDException("??????", string.Format(ResManager.LoadKDString("进行字段必填校验的字段[{0}]不存在", "002002030035953", SubSystemType.BASE),
                    Validation.FieldKey));
            }
            //调用元数据接口，获取各数据包中进行必填检查的字段值，空的则抛出校验错误
            foreach (var item in dataEntities)
            {
                // Rows whose entity has reached the error limit of 50 are skipped.
                if (validateContext.ExceedErrorCount(item, 50))
                {
                    continue;
                }
                bool isEmptyOrNull = IsEmpty(item.DataEntity, validateField);

                if (isEmptyOrNull)
                {
                    string message = string.Empty;
                    //rowIndex = 序数更新更改为实际序号值
                    int rowIndex = item.RowIndex + 1;
                    // A stored sequence value takes priority; sub-entry rows without one fall back
                    // to SubRowIndex plus one, so SubRowIndex 0 shows as row 1.
                    if (entity.SeqDynamicProperty != null && item.DataEntity.DynamicObjectType.Properties.ContainsKey(entity.SeqDynamicProperty.Name))
                    {
                        rowIndex = Convert.ToInt32(item.DataEntity[entity.SeqDynamicProperty.Name]);
                    }
                    else if (validateField.Entity is SubEntryEntity)
                    {
                        rowIndex = item.SubRowIndex + 1;
                    }

                    // EntityType 0 is treated as the header, so the message gives no row number.
                    if (validateField.Entity.EntityType == 0)
                    {
                        message = string.Format(ResManager.LoadKDString("字段“{0}”是必填项", "002002030002401", SubSystemType.BASE), validateField.Name);
                    }
                    else if (validateField.Entity is SubEntryEntity)
                    {
                        int parentRowIndex = item.RowIndex + 1;
                        SubEntryEntity validateEntity = entity as SubEntryEntity;
                        // If EntityKey does not resolve to a SubEntryEntity while the field's
                        // entity is one, the row gets no error.
                        if (validateEntity == null)
                        {
                            continue;
                        }
                        DynamicObject parentObject = item.DataEntity.Parent as DynamicObject;
                        if (validateEntity.ParentEntity != null && validateEntity.ParentEntity.SeqDynamicProperty != null
                            && parentObject != null && parentObject.DynamicObjectType.Properties.ContainsKey(validateEntity.ParentEntity.SeqDynamicProperty.Name))
                        {
                            // The parent row's sequence value replaces RowIndex plus one when the
                            // parent object has that property.
                            parentRowIndex = Convert.ToInt32(validateEntity.ParentEntity.SeqDynamicProperty.GetValue(parentObject));
                        }
                        message = string.Format(ResManager.LoadKDString("单据体“{0}”第{1}行分录对应的子单据体“{2}”第{3}行字段“{4}”是必填项", "002002030027223", SubSystemType.BASE), ((SubEntryEntity)(validateField.Entity)).ParentEntity.Name, parentRowIndex, validateField.Entity.Name, rowIndex, validateField.Name);
                    }
                    else
                    {
                        message = string.Format(ResManager.LoadKDString("单据体“{0}”第{1}行字段“{2}”是必填项", "002002030002404", SubSystemType.BASE), validateField.Entity.Name.ToString(), rowIndex, validateField.Name);
                    }
                    // Uses the row's "Id" as the header key and reports at the configured error
                    // level.
                    validateContext.AddError(item.DataEntity, new ValidationErrorInfo(Validation.DisplayToFieldKey, item.DataEntity["Id"].ToString(), item.DataEntityIndex, item.RowIndex, "E1", message, (string)validateField.Name, Level));
                }
            }
        }

        /// <summary>
        /// Reads the field's value through the property that holds it, then applies an emptiness
        /// test chosen by that property's CLR type; fields of unsupported kinds throw.
        /// </summary>
        internal bool IsEmpty(DynamicObject dynObj, Field field)
        {
            DynamicProperty dynamicProperty;
            // Multi-select fields test the collection property of referenced entities instead of
            // the field's own property.
            if (field is MulBaseDataField)
            {
                dynamicProperty = ((MulBaseDataField)field).RefEntityDynamicProperty;
            }
            else if (field is MulAssistantField)
            {
                dynamicProperty = ((MulAssistantField)field).RefEntityDynamicProperty;
            }
            else if (field is BaseDataTextField)
            {
                // In UseId mode the referenced id is tested; otherwise the typed text is tested.
                if (((BaseDataTextField)field).InputModel == BaseDataTextField.Enum_InputModel.UseId)
                {
                    dynamicProperty = ((BaseDataTextField)field).RefIDDynamicProperty;
                }
                else
                {
                    dynamicProperty = ((BaseDataTextField)field).TextDynamicProperty;
                }
            }
            else if (field is LotField)
            {
                if (((LotField)field).InputModel == LotField.Enum_InputModel.UseId)
                {
                    dynamicProperty = ((LotField)field).RefIDDynamicProperty;
                }
                else
                {
                    dynamicProperty = ((LotField)field).TextDynamicProperty;
                }
            }
            else if (field is BaseDataField)
            {
                // Base data and related flex-group fields test their referenced id property.
                dynamicProperty = ((BaseDataField)field).RefIDDynamicProperty;
            }
            else if (field is RelatedFlexGroupField)
            {
                dynamicProperty = ((RelatedFlexGroupField)field).RefIDDynamicProperty;
            }
            else
            {
                dynamicProperty = field.DynamicProperty;
                // Any other field must map to a simple property; any other kind of property is
                // rejected with an exception.
                if (!(dynamicProperty is ISimpleProperty))
                {
                    throw new Kingdee.BOS.KDException("", string.Format(ResManager.LoadKDString("进行字段必填校验的字段“{0}”不是简单类型。", "002002030002398", SubSystemType.BASE), field.Name));
                }
            }
            Func<object, bool> func;
            if (dynamicProperty.PropertyType == typeof(string))
            {
                func = (object p) => string.IsNullOrWhiteSpace((string)p);
            }
            else if (dynamicProperty.PropertyType.IsValueType)
            {
                // Value types count as empty when equal to their default, e.g. 0 for int, 0m for
                // decimal and false for bool, so an entered zero also fails.
                object defaultValue = Activator.CreateInstance(dynamicProperty.PropertyType);
                func = (object p) => object.Equals(p, defaultValue);
            }
            else if (typeof(LocaleValue).IsAssignableFrom(dynamicProperty.PropertyType))
            {
                // A LocaleValue is converted to string and checked for null or whitespace.
                func = delegate (object p)
                {
                    LocaleValue localeValue = (LocaleValue)p;
                    return string.IsNullOrWhiteSpace((string)localeValue);
                };
            }
            else if (dynamicProperty.PropertyType == typeof(DynamicObjectCollection))
            {
                // Collections count as empty when null or when they have no elements; other
                // reference types count as empty only when null.
                func = (object p) => p == null || ((DynamicObjectCollection)p).Count == 0;
            }
            else
            {
                func = (object p) => p == null;
            }
            return func(dynamicProperty.GetValue(dynObj));
        }
    }
}
