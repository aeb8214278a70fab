/*
 * Stops an operation on base-data records that other data still refers to. Validate keys the batch
 * records by Id and asks the base-data service which of them are referenced. For each reference it
 * returns, an error names the record by number, name or bill number, and names the referencing
 * object. InitializeConfiguration points the check at the form's first entity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Kingdee.BOS;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Base.Validation;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Contracts;

namespace Kingdee.BOS.App.Core.Validation
{
    /// <summary>
    /// 基础资料引用检查器
    /// <remarks>
    /// 此检查器主要适用于BD_ASSISTANTDATA，它是一个特殊的基础资料，由于基础资料可以作为自身的属性，并且可以绑定科目等，因此，存在架构隔离问题，即BD_ASSISTANTDATA这个对象并不能在它所属的数据库实例上进程检查
    /// </remarks>
    /// </summary>
    public class BaseDataRefValidator : AbstractValidator
    {
        public override void Validate(ExtendedDataEntity[] dataEntities, ValidateContext validateContext, Context ctx)
        {
            if (dataEntities == null)
            {
                // 无数据
                return;
            }
            var businessInfo = validateContext.BusinessInfo;
            var form = businessInfo.GetForm();
            // 检查器只适用于基础资料
            if (form.ElementType != ElementTypes.ELEMENT_TYPE_BASEFORM)
            {
                return;
            }
            // Either field stays null when the form defines no key for it. GetDisplayValue handles
            // every combination of present and missing fields.
            Field numberField = null, nameField = null;
            if (!StringUtils.IsEmpty(form.NumberFieldKey))
            {
                numberField = businessInfo.GetField(form.NumberFieldKey);
            }
            if (!StringUtils.IsEmpty(form.NameFieldKey))
            {
                nameField = businessInfo.GetField(form.NameFieldKey);
            }
            
            // Keys are the Id values as strings. Dictionary.Add throws if two batch records share
            // an Id.
            Dictionary<string, ExtendedDataEntity> forms = new Dictionary<string, ExtendedDataEntity>();
            foreach (ExtendedDataEntity row in dataEntities)
            {
                forms.Add(row["Id"].ToString(), row);
            }
            string currentFormId = form.Id;
            // Records of the detail form are checked under the selection form's id.
            if (currentFormId == "BOS_ASSISTANTDATA_DETAIL")
            {
                currentFormId = "BOS_ASSISTANTDATA_SELECT"; 
            }
		Kingdee.BOS.Core.Base.Validation.BaseDataRefValidator baseDataRefValidator = this.Validation as Kingdee.BOS.Core.Base.Validation.BaseDataRefValidator;
		IBaseDataService baseDataService = ServiceHelper.GetService<IBaseDataService>();
		// Passes the batch Ids, the form's key type and the except-reference setting taken from
		// this validator's configuration.
		System.Collections.Generic.List<Kingdee.BOS.Core.Base.Object.BaseDataRefResult> list = baseDataService.CheckBaseDataRefInfo(ctx, currentFormId, forms.Keys.ToArray<string>(), form.GetPkFieldType(), baseDataRefValidator.ExceptRefItem, 1);
            // A null result means no references, so no errors are added.
            if (list == null) return;
	    foreach (Kingdee.BOS.Core.Base.Object.BaseDataRefResult current in list)
	    {
                    // Each result Id is looked up in the batch map, so an Id outside the batch
                    // would throw KeyNotFoundException.
                    ExtendedDataEntity row = forms[current.Id.ToString()];

                    string content;
                    string caption;
                    this.GetDisplayValue(numberField, nameField, ctx, row, out content, out caption);

                    MetaDataService service = new MetaDataService();
                    // The referencing form id is mapped to its base object id, which the message
                    // shows together with the form name.
                    string referenceId = service.GetBaseObjectId(ctx, current.FormId);
                    string referenceText = string.Format(ResManager.LoadKDString("{0}（标识：{1}）", "002002030032241", SubSystemType.BASE, new object[0]), current.FormName, referenceId);
                    string extMsg = string.Empty;
                    // The match is case-insensitive. Only this referencing object adds the extra
                    // cleanup hint to the message.
                    if (StringUtils.EqualsIgnoreCase("BD_FLEXITEMDETAILV", referenceId))
                    {
                        extMsg = ResManager.LoadKDString("(可以使用“科目列表--选项--清理无效的核算维度引用”功能后再试试)", "002002030035207", SubSystemType.BASE, new object[0]);
                    }
                    // The error level comes from the validator's configured LevelId, so the same
                    // reference can be set up as a warning or as an error.
                    validateContext.AddError(row.DataEntity, new ValidationErrorInfo("", row.DataEntity["Id"].ToString(), row.DataEntityIndex, row.RowIndex, "E5", string.Format(ResManager.LoadKDString("{0}为“{1}”的{2}被“{3}”使用，请检查{4}。", "002002030026215", SubSystemType.BASE, new object[0]), new object[]
			{
				caption,
				content,
				this.GetLocaleName(ctx, businessInfo.GetForm().Name),
				referenceText,
				extMsg
			}), content, (ErrorLevel)this.Validation.LevelId));
                }
        }

        /// <summary>
        /// The number is chosen when both fields exist and it is non-blank, otherwise the name; a
        /// single defined field is used alone. Blank content falls back to BillNo and keeps the
        /// default caption. For example, a blank number and the name "Cash" give the content "Cash"
        /// under the name field's caption.
        /// </summary>
        private void GetDisplayValue(Field numberField, Field nameField, Context ctx, ExtendedDataEntity row, out string content, out string caption)
        {
            content = string.Empty;
            caption = ResManager.LoadKDString("编码", "002002030018088", SubSystemType.BASE, new object[0]);
            Field field = null;
            if (numberField != null && nameField != null)
            {
                field = numberField;
                content = GetLocaleName(ctx, row.DataEntity[field.PropertyName]);
                if (string.IsNullOrWhiteSpace(content))
                {
                    field = nameField;
                    content = GetLocaleName(ctx, row.DataEntity[field.PropertyName]);
                }
            }
            else if (numberField != null || nameField != null)
            {
                field = ((numberField == null) ? nameField : numberField);
                content = GetLocaleName(ctx, row.DataEntity[field.PropertyName]);
            }

            if (string.IsNullOrWhiteSpace(content))
            {
                content = row.BillNo;
                return;
            }

            if (field != null)
            {
                caption = GetLocaleName(ctx, field.Name);
            }
        }

        private string GetLocaleName(Context ctx, object value)
        {
            // Null or empty values become "". A LocaleValue is read for the user's LCID, and
            // anything else uses ToString.
            if (ObjectUtils.IsNullOrEmpty(value))
            {
                return "";
            }
            if (value is LocaleValue)
            {
                return ((LocaleValue)value)[ctx.UserLocale.LCID];
            }
            return value.ToString();
        }

        /// <summary>
        /// 初始化验校规则配置
        /// </summary>
        /// <remarks>基础资料引用检查器，需要初始化其实体Key</remarks>
        /// <param name="validateContext">检查器上下文</param>
        /// <param name="ctx">上下文</param>
        public override void InitializeConfiguration(ValidateContext validateContext, Context ctx)
        {
            base.InitializeConfiguration(validateContext, ctx);
            if (validateContext.BusinessInfo != null)
            {
                // The first entity of the business info is the one checked.
                this.EntityKey = validateContext.BusinessInfo.GetEntity(0).Key;
            }
        }
    }
}
