/*
 * Rejects text fields whose values contain SQL or script keywords when the platform configuration
 * turns on either check. Validate first calls IsEnable, which reads both switches into the
 * instance flags. It then tests each data entity's string or LocaleValue value with CharCheckUtil
 * and adds an error whose wording depends on whether the field sits in the header, an entry or a
 * sub-entry.
 */
using System;
using System.Linq;
using System.Text;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System.Data;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.App.Core.Validation
{
    public class TextLegalityValidator : SingleFieldValidator
    {
        /// <summary>
        /// Both flags are set by IsEnable from the platform configuration on each Validate call.
        /// </summary>
        private bool _isSqlEnable;
        private bool _isScriptEnable;
        private SystemParameterService _service;

        public override void Validate(ExtendedDataEntity[] dataEntities, ValidateContext validateContext, Context ctx)
        {
            if (dataEntities == null)
            {
                return;
            }

            // Neither check is run unless at least one of them is switched on.
            var isEnable = this.IsEnable(ctx);
            if (!isEnable)
            {
                return;
            }

            var field = GetField(this.EntityKey, this.Validation.FieldKey, validateContext.BusinessInfo);
            var textField = field as TextField;

            // Only text fields are checked; any other field type ends validation with no errors.
            if (textField == null)
            {
                return;
            }

            var dynamicFiled=field.DynamicProperty;
            var entity=GetEntity(this.EntityKey,validateContext.BusinessInfo);

            foreach (var extendDataEntity in dataEntities)
            {
                var value=dynamicFiled.GetValue(extendDataEntity.DataEntity);

                // A null value converts to an empty string, so it is skipped here before GetType
                // is called on it.
                if (string.IsNullOrWhiteSpace(Convert.ToString(value).Trim()))
                {
                    continue;
                }

                if (value.GetType() == typeof(String) || value is LocaleValue)
                {
                    StringBuilder errInfo=new StringBuilder();

                    // A field flagged with IgnoreTextLegalityValidate gathers no keywords, so the
                    // message stays empty and the row passes.
                    if (_isSqlEnable && !textField.IgnoreTextLegalityValidate)
                    {
                        string sqlKey = CharCheckUtil.GetSqlKeys(value.ToString());
                        errInfo.Append(sqlKey);
                    }

                    if (_isScriptEnable && !textField.IgnoreTextLegalityValidate)
                    {
                        string scriptKey = CharCheckUtil.GetScriptKeys(value.ToString());
                        errInfo.Append(scriptKey);
                    }

                    string message = errInfo.ToString();
                    if (string.IsNullOrWhiteSpace(message))
                    {
                        continue;
                    }

                    // The last character of the combined keyword text is cut off before it goes
                    // into the message.
                    message = message.Substring(0, message.Length - 1);
                    string error = String.Empty;
                    // The row number defaults to RowIndex + 1 and is replaced by the entity's
                    // sequence field value when the row has that property, e.g. RowIndex 2 gives 3
                    // without a sequence field.
                    var seqIndexFromSeqField = extendDataEntity.RowIndex + 1;
                    if ((entity.SeqDynamicProperty !=null) && extendDataEntity.DataEntity.DynamicObjectType.Properties.ContainsKey(entity.SeqDynamicProperty.Name))
                    {
                        seqIndexFromSeqField = Convert.ToInt32(extendDataEntity.DataEntity[entity.SeqDynamicProperty.Name]);
                    }

                    if (field.Entity.EntityType == EntityType.Main)
                    {
                        error = string.Format(ResManager.LoadKDString("字段“{0}”存在非法字符{1}","002002030032436",SubSystemType.BOS), field.Name,message);
                    }
                    else if (field.Entity is SubEntryEntity)
                    {
                        // For a sub-entry, the parent entry row's number also comes from the
                        // parent's sequence field when the parent row has one, and otherwise from
                        // RowIndex + 1.
                        var rowIndexFromCollection = extendDataEntity.RowIndex + 1;
                        var currentEntity=entity as SubEntryEntity;
                        var parentRow=(extendDataEntity.DataEntity as DataEntityBase).Parent as DynamicObject;
                        if (currentEntity.ParentEntity != null && ((Entity)currentEntity.ParentEntity).SeqDynamicProperty != null && parentRow != null && parentRow.DynamicObjectType.Properties.ContainsKey(((Entity)currentEntity.ParentEntity).SeqDynamicProperty.Name))
                        {
                            rowIndexFromCollection = Convert.ToInt32(((Entity)currentEntity.ParentEntity).SeqDynamicProperty.GetValue(parentRow));
                        }
                        error = string.Format(ResManager.LoadKDString("单据体“{0}”第{1}行分录对应的子单据体“{2}”第{3}行字段“{4}”是存在非法字符{5}", "002002030032437", SubSystemType.BOS),((field.Entity as SubEntryEntity).ParentEntity.Name).ToString(), rowIndexFromCollection,(field.Entity.Name).ToString(),seqIndexFromSeqField,field.Name,message);
                    }
                    else
                    {
                        error = string.Format(ResManager.LoadKDString("单据体“{0}”第{1}行字段“{2}”是存在非法字符{3}", "002002030032438", SubSystemType.BOS), (field.Entity.Name).ToString(), seqIndexFromSeqField, field.Name, message);
                    }

                    // The error is keyed by the data entity's Id and reported at the validator's
                    // configured level.
                    validateContext.AddError(extendDataEntity.DataEntity, new ValidationErrorInfo((string)this.Validation.DisplayToFieldKey, extendDataEntity.DataEntity["Id"].ToString(), extendDataEntity.DataEntityIndex, extendDataEntity.RowIndex, "E1", error, field.Name, this.Level));
                    
                }
            }

        }

        /// <summary>
        /// 根据租户配置，判断是否进行校验
        /// </summary>
        private bool IsEnable(Kingdee.BOS.Context ctx)
        {
            // The service is created once and kept, but the configuration is loaded again on each
            // call.
            if (_service == null)
            {
                _service = new SystemParameterService();
            }
            // With no platform configuration record, both checks count as off.
            DynamicObject dataEntity = _service.Load(ctx,0L, 0L, "BOS_PlatformConfig", 0L, true);

            bool res = false;
            if (dataEntity == null)
            {
                return false;
            }

            if (dataEntity.DynamicObjectType.Properties.ContainsKey(FormConst.IsEnableSqlKeyCheck))
            {
                object obj = dataEntity[FormConst.IsEnableSqlKeyCheck];
                // A switch is set only when the property exists and its value parses as a boolean.
                if (obj != null && bool.TryParse(obj.ToString(), out res))
                {
                    this._isSqlEnable = res;
                }
            }

            if (dataEntity.DynamicObjectType.Properties.ContainsKey(FormConst.IsEnableScriptKeyCheck))
            {
                object obj = dataEntity[FormConst.IsEnableScriptKeyCheck];
                if (obj != null && bool.TryParse(obj.ToString(), out res))
                {
                    this._isScriptEnable = res;
                }
            }

            return this._isSqlEnable || this._isScriptEnable;
        }
    }
}
