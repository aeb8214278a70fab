/*
 * Checks that every configured field is filled in on each incoming row and reports error E20 with
 * a message that says where the value is missing. InitializeConfiguration parses each
 * "entity:field" pair of Validation.Express into lstFieldKeys and EntityKey, then calls the base.
 * Initialize resolves EntityKey to validateEntity and records whether it is a sub-entry entity.
 * Validate tests each row against each field. GetMessage reads validateEntity, ValidateSubEntity
 * and the base's ValidateHeadEntity, so Initialize must run before Validate.
 */
using System;
using System.Collections.Generic;
using Kingdee.BOS;
using Kingdee.BOS.Core.Bill;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Resource;

namespace Kingdee.BOS.App.Core.Validation
{
    public class MustInputValidator : AbstractValidator
    {
        #region members
        /// <summary>
        /// Holds the field keys of all Express pairs in order; InitializeConfiguration fills it and
        /// Validate reads it for each row.
        /// </summary>
        IList<string> lstFieldKeys;

        /// <summary>
        /// Set in Initialize when validateEntity is a SubEntryEntity; it selects the sub-entry
        /// wording in GetMessage.
        /// </summary>
        bool ValidateSubEntity = false;
        /// <summary>
        /// The entity named by EntityKey; GetMessage reads its name and, for sub-entries, its
        /// parent entity.
        /// </summary>
        Entity validateEntity;
        #endregion
        public override void InitializeConfiguration(ValidateContext validateContext, Context ctx)
        {
            // Without a colon there is no pair to parse, so configuration fails with an exception.
            if (String.IsNullOrEmpty(this.Validation.Express) || this.Validation.Express.IndexOf(':') < 0)
            {
                throw new ApplicationException(ResManager.LoadKDString("未配置要进行必录检查的字段，请先设置必录检查字段！", "002002030027626", SubSystemType.BASE));
            }

            string[] ValidationKeys = this.Validation.Express.Split(';');

            lstFieldKeys = new List<string>();
            if (ValidationKeys.Length > 0)
            {
                foreach (var keys in ValidationKeys)
                {
                    if (keys.Length > 0 && keys.IndexOf(':') > 0)
                    {
                        string[] keyInfo = keys.Split(':');
                        // Each pair overwrites EntityKey, so with several pairs the last entity
                        // key wins while every field key is kept.
                        EntityKey = keyInfo[0];
                        lstFieldKeys.Add(keyInfo[1]);
                    }
                }
            }
            // The base runs after EntityKey is set, so its setup sees the parsed key.
            base.InitializeConfiguration(validateContext, ctx);
        }

        public override void Initialize(ExtendedDataEntity[] dataEntities, ValidateContext validateContext, Context ctx)
        {
            base.Initialize(dataEntities, validateContext, ctx);

            // Resolved on each Initialize call, so validateEntity and ValidateSubEntity match the
            // current business info.
            validateEntity = validateContext.BusinessInfo.GetEntity(EntityKey);
            if ((validateEntity as SubEntryEntity) != null)
            {
                ValidateSubEntity = true;
            }
            else
            {
                ValidateSubEntity = false;
            }
        }

        public override void Validate(ExtendedDataEntity[] dataEntities, ValidateContext validateContext, Context ctx)
        {
            if (this.Validation.LevelId == (int)ErrorLevel.Warning && validateContext.IgnoreWarning)
            {
                return;
            }
            // Null or empty input produces no errors.
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(dataEntities))
            {
                return;
            }
            foreach (var item in dataEntities)
            {
                DynamicObject dataEntity = item.DataEntity;
                foreach (var fieldKey in lstFieldKeys)
                {
                    // Fields are looked up by key alone; a key that is not found in the business
                    // info is skipped without an error.
                    Field validateField = validateContext.BusinessInfo.GetField(fieldKey);
                    if (validateField == null)
                    {
                        continue;
                    }
                    object fieldValue = dataEntity[validateField.PropertyName];
                    // For base-data text and lot fields outside UseId input mode, the typed text
                    // is tested instead of the stored value.
                    if (validateField is BaseDataTextField)
                    {
                        if (((BaseDataTextField)validateField).InputModel != BaseDataTextField.Enum_InputModel.UseId)
                        {
                            fieldValue = dataEntity[((BaseDataTextField)validateField).TextPropertyName];
                        }
                    }
                    else if (validateField is Kingdee.BOS.Core.Metadata.FieldElement.LotField)
                    {
                        if (((Kingdee.BOS.Core.Metadata.FieldElement.LotField)validateField).InputModel != Kingdee.BOS.Core.Metadata.FieldElement.LotField.Enum_InputModel.UseId)
                        {
                            fieldValue = dataEntity[((Kingdee.BOS.Core.Metadata.FieldElement.LotField)validateField).TextPropertyName];
                        }
                    }
                    bool isEmptyOrNull = ObjectUtils.IsNullOrEmptyOrWhiteSpace(fieldValue);
                    // A collection value counts as empty only when it has no elements, which
                    // overrides the general emptiness test.
                    if (fieldValue is DynamicObjectCollection)
                    {
                        isEmptyOrNull = ((DynamicObjectCollection)fieldValue).Count == 0;
                    }
                    if (isEmptyOrNull)
                    {
                        // The error carries the row's DataEntityIndex and RowIndex, so each
                        // missing field on each row gets its own entry.
                        validateContext.AddError(item, new ValidationErrorInfo(
                                    fieldKey,
                                    GetHeadPkValue(dataEntity),
                                     item.DataEntityIndex,
                                    item.RowIndex,
                                    "E20",
                                    this.GetMessage(validateField, item, validateContext),
                                    validateField.Name.ToString(),
                                    (ErrorLevel)this.Validation.LevelId));
                    }
                }
            }
        }

        /// <summary>
        /// Builds the message for one row. Header fields get the head prefix, sub-entry rows name
        /// the parent row and the sub-row, and other entry rows name their row number.
        /// </summary>
        private string GetMessage(Field validateField, ExtendedDataEntity item, ValidateContext validateContext)
        {
            string separator = "";
            string entityValidateInfo = string.Format("【{0}】", this.validateEntity.Name.ToString());
            string keyValidateInfo = string.Format(ResManager.LoadKDString("，【{0}】字段必录", "002002030027627", SubSystemType.BASE), validateField.Name.ToString());
            string message = entityValidateInfo + keyValidateInfo;
            Entity entity = validateContext.BusinessInfo.GetEntity(EntityKey);

            if (ValidateHeadEntity)
            {
                separator = ResManager.LoadKDString("单据头实体", "002002030027628", SubSystemType.BASE);
                message = separator + entityValidateInfo + keyValidateInfo;
            }
            else if (ValidateSubEntity)
            {
                // Defaults to the zero-based RowIndex plus one, so RowIndex 2 shows as row 3,
                // unless the parent row carries a sequence property.
                int rowIndex = item.RowIndex + 1;
                SubEntryEntity subEntryEntity = entity as SubEntryEntity;
                DynamicObject parentObject = item.DataEntity.Parent as DynamicObject;
                if (subEntryEntity.ParentEntity != null && subEntryEntity.ParentEntity.SeqDynamicProperty != null
                    && parentObject != null && parentObject.DynamicObjectType.Properties.ContainsKey(subEntryEntity.ParentEntity.SeqDynamicProperty.Name))
                {
                    // The parent's sequence value replaces the computed position, so the message
                    // shows the number stored on that row.
                    rowIndex = Convert.ToInt32(subEntryEntity.ParentEntity.SeqDynamicProperty.GetValue(parentObject));
                }

                // Sub-row numbers follow the same rule: SubRowIndex plus one, unless the row has
                // its own sequence property.
                int entryEntityRowIndex = item.SubRowIndex + 1;
                if (entity.SeqDynamicProperty != null && item.DataEntity.DynamicObjectType.Properties.ContainsKey(entity.SeqDynamicProperty.Name))
                {
                    entryEntityRowIndex = Convert.ToInt32(entity.SeqDynamicProperty.GetValue(item.DataEntity));
                }

                separator = ResManager.LoadKDString("子单据体实体", "002002030027629", SubSystemType.BASE);
                message = string.Format(ResManager.LoadKDString("单据体【{0}】第【{1}】行分录对应的，", "002002030027630", SubSystemType.BASE), ((SubEntryEntity)validateEntity).ParentEntity.Name.ToString(), rowIndex) + separator + entityValidateInfo + string.Format(ResManager.LoadKDString("第【{0}】行分录", "002002030027631", SubSystemType.BASE), entryEntityRowIndex) + keyValidateInfo;
            }
            else
            {
                separator = ResManager.LoadKDString("单据体实体", "002002030027632", SubSystemType.BASE);
                int rowIndex = item.RowIndex + 1;
                // Entry rows use the stored sequence value when the row type has that property.
                if (entity.SeqDynamicProperty != null && item.DataEntity.DynamicObjectType.Properties.ContainsKey(entity.SeqDynamicProperty.Name))
                {
                    rowIndex = Convert.ToInt32(item.DataEntity[entity.SeqDynamicProperty.Name]);
                }
                message = separator + entityValidateInfo + string.Format(ResManager.LoadKDString("第【{0}】行分录", "002002030027631", SubSystemType.BASE), rowIndex) + keyValidateInfo;
            }
            return message;
        }
    }
}
