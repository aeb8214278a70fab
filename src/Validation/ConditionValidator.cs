/*
 * Checks each data entity against a configured condition expression and records an error for every
 * row whose result signals failure. InitializeConfiguration derives the entity key from the fields
 * the expression references when none is configured. Validate resolves the error text once per
 * call into ErrMessage, which Verify returns on failure. GetMessage then fills field placeholders
 * through GetAlertMessage and prefixes bill number and row position. One model proxy and row model
 * are shared by all rows, with ActiveRow and DataObject reset for each row before evaluation.
 */
using Kingdee.BOS.App.Core.PlugInProxy;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DependencyRules;
using Kingdee.BOS.Core.DependencyRules.RowModel;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Metadata.FormValidationElement;
using Kingdee.BOS.Core.Metadata.Util;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Kingdee.BOS.App.Core.Validation
{
	public class ConditionValidator : AbstractValidator
	{
		/// <summary>
		/// Casts base.Validation, so it yields null when no validation is set and throws if the
		/// validation is of another type.
		/// </summary>
		public ConditionValidation ConditionValidation
		{
			get
			{
				return (ConditionValidation)base.Validation;
			}
		}

		public string Filter { get; set; }

		public override void InitializeConfiguration(ValidateContext validateContext, Context ctx)
		{
			base.InitializeConfiguration(validateContext, ctx);
			// Only derives a key when a validation exists and no entity key was configured, so an
			// explicit key always wins.
			if (base.Validation != null && string.IsNullOrWhiteSpace(EntityKey))
			{
				this.EntityKey = GetEntryKey(validateContext);
			}
		}

		public override string EntityKey
		{
			get
			{
				return base.EntityKey;
			}
			set
			{
				base.EntityKey = value;
			}
		}

		/// <summary>
		/// Holds the text resolved at the start of Validate and is returned by Verify, so Verify
		/// relies on Validate having set it for the current locale.
		/// </summary>
		private string ErrMessage { get; set; }

		public override void Validate(ExtendedDataEntity[] dataEntities, ValidateContext validateContext, Context ctx)
		{
			// Fallback order is the error message in the user's locale, then the description in
			// that locale, then the LCID 2052 error message, and finally a localized template
			// filled with the LCID 2052 description.
			this.ErrMessage = this.ConditionValidation.ErrorMessage[ctx.UserLocale.LCID];
			if (this.ErrMessage.IsNullOrEmptyOrWhiteSpace())
			{
				this.ErrMessage = this.Validation.Description[ctx.UserLocale.LCID];
			}
			if (this.ErrMessage.IsNullOrEmptyOrWhiteSpace())
			{
				this.ErrMessage = (this.ConditionValidation.ErrorMessage[2052].IsNullOrEmptyOrWhiteSpace() ? string.Format(ResManager.LoadKDString("【校验不通过，请联系管理员配置({0}校验器)在当前语言下的提示语】", "002002030031749", SubSystemType.FORM, new object[0]), this.ConditionValidation.Description[2052]) : this.ConditionValidation.ErrorMessage[2052]);
			}
			// Warning-level validations (LevelId 1) are skipped when the context ignores warnings;
			// the message is resolved before any of these early returns.
			if (this.Validation.LevelId == 1 && validateContext.IgnoreWarning)
			{
				return;
			}
			if (dataEntities == null)
			{
				return;
			}
			if (dataEntities.Length <= 0)
			{
				return;
			}
			if (StringUtils.IsEmpty(this.Validation.Express))
			{
				return;
			}
			// Stays empty when no operation number is given or the form has no such operation, and
			// then adds no prefix to the display name.
			string operationName = "";
			if (!ObjectUtils.IsNullOrEmpty(validateContext.OperationNumber))
			{
				FormOperation operation = validateContext.BusinessInfo.GetForm().GetOperation(validateContext.OperationNumber);
				if (operation != null)
				{
					operationName = (string)operation.OperationName;
				}
			}
			using (DynamicFormModelProxy dynamicFormModelProxy = DynamicFormModelHelper.CreateModelProxy(ctx, validateContext.BusinessInfo, null))
			{
				// The row model and parameter are built once for the expression and reused; only
				// ActiveRow and the proxy's DataObject change per row.
				DynamicRowModel dynamicRowModel = new DynamicRowModel(EntityKey, dynamicFormModelProxy);
				VerifyExpressionParameter verifyExpressionParameter = new VerifyExpressionParameter(dynamicRowModel, ConditionValidation.BosExpression, validateContext.FunctionLib);
				verifyExpressionParameter.RowModel = dynamicRowModel;
				// Counts every entity from 1, including rows skipped by the error limit, and is
				// passed to GetMessage as its rowIndex.
				int rowNumber = 0;
				foreach (ExtendedDataEntity extendedDataEntity in dataEntities)
				{
					rowNumber++;
					// Rows are evaluated only while the context reports that the error count, with
					// a limit of 50, is not exceeded for this entity.
					if (!validateContext.ExceedErrorCount(extendedDataEntity, 50))
					{
						verifyExpressionParameter.ActiveRow = extendedDataEntity.DataEntity;
						// Points the model at the row's head object so that expression terms on
						// head fields evaluate against the same bill as the active row.
						dynamicFormModelProxy.DataObject = DynamicFormModelHelper.GetHeadDataObject(extendedDataEntity.DataEntity);
						string errorMessage = Verify(verifyExpressionParameter);
						if (!string.IsNullOrWhiteSpace(errorMessage))
						{
							// With no display field configured the name is the bill number or the
							// root Id, prefixed by the operation name, e.g. "Save" and "B001" give
							// "Save：B001"; with one configured it becomes the field's name, or
							// stays the raw key if the field is not found.
							string displayName = (string)this.ConditionValidation.DisplayToFieldKey;
							if (string.IsNullOrWhiteSpace(displayName))
							{
								if (!extendedDataEntity.BillNo.IsNullOrEmptyOrWhiteSpace())
								{
									displayName = (operationName.IsNullOrEmptyOrWhiteSpace() ? extendedDataEntity.BillNo : (operationName + "：" + extendedDataEntity.BillNo));
								}
								else
								{
									displayName = (operationName.IsNullOrEmptyOrWhiteSpace() ? this.GetBillPKId(extendedDataEntity) : (operationName + "：" + this.GetBillPKId(extendedDataEntity)));
								}
							}
							else if (validateContext.BusinessInfo.GetField((string)this.ConditionValidation.DisplayToFieldKey) != null)
							{
								displayName = (string)validateContext.BusinessInfo.GetField((string)this.ConditionValidation.DisplayToFieldKey).Name;
							}
							validateContext.AddError(extendedDataEntity.DataEntity, new ValidationErrorInfo((string)this.ConditionValidation.DisplayToFieldKey, this.GetBillPKId(extendedDataEntity), extendedDataEntity.DataEntityIndex, extendedDataEntity.RowIndex, "E1", this.GetMessage(extendedDataEntity, validateContext, errorMessage, rowNumber), displayName, (ErrorLevel)this.Validation.LevelId));
						}
					}
				}
			}
		}

		/// <summary>
		/// Replaces each field key named in the alert text with the quoted value of that field on
		/// the data entity, leaving the text unchanged when it is blank, the entity is null or no
		/// keywords are found.
		/// </summary>
		protected virtual string GetAlertMessage(DynamicObject dataEntity, ValidateContext validateContext, string alertInfo)
		{
			if (alertInfo.IsNullOrEmptyOrWhiteSpace() || dataEntity == null)
			{
				return alertInfo;
			}
			List<string> alertMsgKeyword = RegexUtil.GetAlertMsgKeyword(alertInfo);
			if (alertMsgKeyword.Count == 0)
			{
				return alertInfo;
			}
			// If the text contains a double quote, a key matches only between two double quotes;
			// otherwise it matches bare or wrapped in braces, the conditional requiring a closing
			// brace only when an opening one matched, so "{FQty}" and "FQty" both match.
			string keyPatternFormat = alertInfo.Contains('"') ? "(\"){0}\\1" : "(\\{{){0}(?(1)\\}})";
			BusinessInfo businessInfo = validateContext.BusinessInfo;
			// Case-insensitive map of only the form fields whose keys appear in the alert text.
			Dictionary<string, Field> dicFields = (from f in businessInfo.GetFieldList()
			where alertMsgKeyword.Contains(f.Key, StringComparer.OrdinalIgnoreCase)
			select f).ToDictionary((Field k) => k.Key, (Field v) => v, StringComparer.OrdinalIgnoreCase);
			for (int j = 0; j < alertMsgKeyword.Count; j++)
			{
				string key = alertMsgKeyword[j];
				string pattern = string.Format(keyPatternFormat, key);
				alertInfo = Regex.Replace(alertInfo, pattern, delegate(Match m)
				{
					// A match is kept as written when the key has no field, the entity lacks the
					// field's property, or a referenced object has no Name; otherwise the Name of
					// a referenced object or the plain value is inserted in double quotes, e.g. 5
					// becomes "5".
					if (!dicFields.ContainsKey(key) || dicFields[key] == null)
					{
						return m.Value;
					}
					string propertyName = dicFields[key].PropertyName;
					if (!dataEntity.DynamicObjectType.Properties.Contains(propertyName))
					{
						return m.Value;
					}
					object fieldValue = dataEntity[propertyName];
					DynamicObject refObject = fieldValue as DynamicObject;
					if (refObject != null)
					{
						if (refObject.DynamicObjectType.Properties.Contains("Name"))
						{
							return string.Format("\"{0}\"", refObject["Name"]);
						}
						return m.Value;
					}
					else
					{
						return string.Format("\"{0}\"", fieldValue);
					}
				}, RegexOptions.IgnoreCase);
			}
			return alertInfo;
		}

		/// <summary>
		/// Builds the final text as a bill prefix plus the row position for entry and sub-entry
		/// entities, followed by the placeholder-filled message.
		/// </summary>
		private string GetMessage(ExtendedDataEntity row, ValidateContext validateContext, string errMessage, int rowIndex = 0)
		{
			string message = GetAlertMessage(row.DataEntity, validateContext, errMessage);
			Entity entity = validateContext.BusinessInfo.GetEntity(this.EntityKey);
			if (entity == null)
			{
				return message;
			}
			string billPrefix = "";
			// A prefix is built only for a non-blank bill number, naming the form's bill number
			// field when one exists and using a generic number template otherwise.
			if (row.BillNo.Trim() != "")
			{
				Field billNoField = validateContext.BusinessInfo.GetBillNoField();
				if (billNoField != null)
				{
					if (!row.BillNo.IsNullOrEmptyOrWhiteSpace())
					{
						billPrefix = string.Format(ResManager.LoadKDString("{0}为“{1}”的{2}，", "002002030007981", SubSystemType.FORM, new object[0]), billNoField.Name, row.BillNo, validateContext.BusinessInfo.GetForm().Name);
					}
					else
					{
						billPrefix = string.Format(ResManager.LoadKDString("选定的第{0}行记录，{1}", "002002030023654", SubSystemType.FORM, new object[0]), rowIndex, validateContext.BusinessInfo.GetForm().Name);
					}
				}
				else
				{
					billPrefix = string.Format(ResManager.LoadKDString("编号为“{0}”的{1}，", "002002030008173", SubSystemType.FORM, new object[0]), row.BillNo, validateContext.BusinessInfo.GetForm().Name);
				}
			}
			// Head rows get no row position; for LCID 1033 a space separates prefix and message.
			if (entity is HeadEntity)
			{
				if (base.Context.UserLocale.LCID == 1033)
				{
					return string.Format("{0} {1}", billPrefix, message).Trim();
				}
				return string.Format("{0}{1}", billPrefix, message).Trim();
			}
			else if (entity is Kingdee.BOS.Core.Metadata.EntityElement.EntryEntity && !(entity is SubEntryEntity))
			{
				// The row number is RowIndex + 1 unless the entity's sequence property exists on
				// the row, e.g. RowIndex 2 gives row 3.
				int rowNumber = row.RowIndex + 1;
				if (entity.SeqDynamicProperty != null && row.DataEntity.DynamicObjectType.Properties.ContainsKey(entity.SeqDynamicProperty.Name))
				{
					rowNumber = Convert.ToInt32(entity.SeqDynamicProperty.GetValue(row.DataEntity));
				}
				return string.Format(ResManager.LoadKDString("{0}第{1}行分录，{2}", "002002030002320", SubSystemType.FORM, new object[0]), billPrefix, rowNumber, message).Trim();
			}
			else
			{
				// Sub-entry rows report the parent entry's row number, read from the parent's
				// sequence property when available, and their own number from SubRowIndex + 1 or
				// their sequence property.
				int parentRowNumber = row.RowIndex + 1;
				SubEntryEntity subEntryEntity = entity as SubEntryEntity;
				DynamicObject parentRow = row.DataEntity.Parent as DynamicObject;
				if (subEntryEntity.ParentEntity != null && subEntryEntity.ParentEntity.SeqDynamicProperty != null && parentRow != null && parentRow.DynamicObjectType.Properties.ContainsKey(subEntryEntity.ParentEntity.SeqDynamicProperty.Name))
				{
					parentRowNumber = Convert.ToInt32(subEntryEntity.ParentEntity.SeqDynamicProperty.GetValue(parentRow));
				}
				int subRowNumber = row.SubRowIndex + 1;
				if (entity.SeqDynamicProperty != null && row.DataEntity.DynamicObjectType.Properties.ContainsKey(entity.SeqDynamicProperty.Name))
				{
					subRowNumber = Convert.ToInt32(entity.SeqDynamicProperty.GetValue(row.DataEntity));
				}
				return string.Format(ResManager.LoadKDString("{0}第{1}行分录的第{2}行子分录，{3}", "002002030002323", SubSystemType.FORM, new object[0]), new object[]
				{
					billPrefix,
					parentRowNumber,
					subRowNumber,
					message
				}).Trim();
			}
		}

		/// <summary>
		/// Returns ErrMessage when the expression is true and ErrorWhenExpressIsTrue is set, or
		/// when it is false and the flag is clear; an empty string means the row passed.
		/// </summary>
		private string Verify(VerifyExpressionParameter verifyParam)
		{
			bool isExpressionTrue = ConditionParser.VerifyExpression(verifyParam);
			if (ConditionValidation.ErrorWhenExpressIsTrue)
			{
				if (isExpressionTrue)
				{
					return ErrMessage;
				}
			}
			else if (!isExpressionTrue)
			{
				return ErrMessage;
			}
			return "";
		}

		private string GetEntryKey(ValidateContext validateContext)
		{
			// The referenced keys are computed once and cached on the shared Validation object,
			// keeping only the part before the first dot, e.g. "FMaterialId.FNumber" becomes
			// "FMaterialId".
			if (Validation.ExpressRefFieldsExt == null)
			{
				Validation.ExpressRefFieldsExt = ConditionParser.GetExpFieldKeys(Validation.Express).Select((string p) => p.Split(new char[]
				{
					'.'
				})[0]).ToList<string>();
			}
			List<string> expressRefFieldsExt = Validation.ExpressRefFieldsExt;
			BusinessInfo businessInfo = validateContext.BusinessInfo;
			BOSField bosfield;
			BOSTable bostable = null;
			// Keys that are not known BOS fields are skipped; among the rest the table that
			// compares greatest is kept, so its entity decides the key.
			foreach (string fieldKey in expressRefFieldsExt)
			{
				if (businessInfo.TryGetBOSFieldByKey(fieldKey, out bosfield))
				{
					if (bostable == null)
					{
						bostable = bosfield.Table;
					}
					else if (bosfield.Table.CompareTo(bostable) > 0)
					{
						bostable = bosfield.Table;
					}
				}
			}
			if (bostable == null)
			{
				// Falls back to the first entry's key when no referenced field maps to a table.
				return validateContext.BusinessInfo.Entrys[0].Key;
			}
			return bostable.Entity.Key;
		}

		/// <summary>
		/// Walks up the parent chain to the root object and formats its "Id", so entry and
		/// sub-entry rows report their bill's id.
		/// </summary>
		private string GetBillPKId(ExtendedDataEntity row)
		{
			DynamicObject dynamicObject = row.DataEntity;
			while (dynamicObject.Parent != null)
			{
				dynamicObject = (dynamicObject.Parent as DynamicObject);
			}
			return string.Format("{0}", dynamicObject["Id"]);
		}
	}
}
