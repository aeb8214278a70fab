/*
 * Checks that a checkbox field used as a default flag is set on only one record of its table,
 * reading entity and field keys from an "entityKey:fieldKey" expression. Validate asks
 * HasDefaultData whether any record other than the first entity's already has the flag set in the
 * database. At Error or FatalError level such a conflict is reported; at lower levels the flag is
 * cleared in the table and a notice is added. Without a conflict, any earlier error with this
 * validator's code is removed.
 */
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.Resource;
using System;
using System.Text;

namespace Kingdee.BOS.App.Core.Validation
{
	public class DefaultDataValidator : SingleFieldValidator
	{
		public override void InitializeConfiguration(ValidateContext validateContext, Context ctx)
		{
			base.InitializeConfiguration(validateContext, ctx);
			// The expression must contain a colon; otherwise configuration fails with a localized
			// exception.
			if (string.IsNullOrEmpty(this.Validation.Express) || this.Validation.Express.IndexOf(':') < 0)
			{
				throw new ApplicationException(ResManager.LoadKDString("未配置要进行检查的字段，请先设置检查字段！", "002002030002332", SubSystemType.FORM, new object[0]));
			}
			string[] expressParts = this.Validation.Express.Split(new char[]
			{
				';'
			});
			// Only the first ';'-separated part is used, e.g. "FBillHead:FIsDefault;x" sets entity
			// key "FBillHead" and field key "FIsDefault"; a part starting with a colon is ignored.
			if (expressParts.Length > 0)
			{
				string entityFieldPair = expressParts[0];
				if (entityFieldPair.Length > 0 && entityFieldPair.IndexOf(':') > 0)
				{
					this.EntityKey = entityFieldPair.Split(new char[]
					{
						':'
					})[0];
					base.Validation.FieldKey = entityFieldPair.Split(new char[]
					{
						':'
					})[1];
				}
			}
		}

		public override void Validate(ExtendedDataEntity[] dataEntities, ValidateContext validateContext, Context ctx)
		{
			if (this.Validation.LevelId == 1 && validateContext.IgnoreWarning)
			{
				return;
			}
			if (dataEntities == null)
			{
				return;
			}
			Entity entity = base.GetEntity(this.EntityKey, validateContext.BusinessInfo);
			Field field = base.GetField(this.EntityKey, base.Validation.FieldKey, validateContext.BusinessInfo);
			string billPkId = string.Empty;
			if (dataEntities.Length > 0)
			{
				// The first entity's primary key serves as the bill id on any error added below.
				billPkId = this.GetPkFieldValue(entity, dataEntities[0].DataEntity);
			}
			if (field != null && field is CheckBoxField)
			{
				string message = ResManager.LoadKDString("默认设置数据已被覆盖！", "002002030002335", SubSystemType.FORM, new object[0]);
				if (this.HasDefaultData(dataEntities, validateContext, ctx))
				{
					if (this.Level == ErrorLevel.Error || this.Level == ErrorLevel.FatalError)
					{
						message = ResManager.LoadKDString("系统已经进行默认数据设置，请清除后再设置默认数据！", "002002030002338", SubSystemType.FORM, new object[0]);
					}
					else
					{
						// Below error level the flag is reset to '0' on every row of the table
						// where it is set, then the notice is still added.
						DBUtils.Execute(ctx, string.Format("update {0} set {1}='0' where not({1}='0' or {1}='' or {1} is null)", field.Entity.TableName, field.FieldName));
					}
					validateContext.AddError(dataEntities, new ValidationErrorInfo((string)this.Validation.DisplayToFieldKey, billPkId, 0, 0, "DefaultDataValidator", message, (string)field.Name, this.Level));
					return;
				}
				// With no conflict, a previous error recorded under this validator's code for the
				// display field is removed.
				validateContext.RemoveError(dataEntities, (string)this.Validation.DisplayToFieldKey, 0, "DefaultDataValidator");
				return;
			}
			else
			{
				// Only checkbox fields are accepted; any other field type stops validation with an
				// exception naming its property type.
				throw new ApplicationException(string.Format(ResManager.LoadKDString("进行默认数据设置合法性校验的字段必须是布尔类型，而当前要检测的属性{0}是{1}类型。", "002002030002341", SubSystemType.FORM, new object[0]), field.Name, field.DynamicProperty.PropertyType));
			}
		}

		/// <summary>
		/// Queries the field's table for any row whose key differs from the first entity's and
		/// whose flag is neither '0', empty nor null; "top 1 1" yields 1 on a hit and the scalar
		/// defaults to 0 otherwise. Value-type keys are written unquoted, other keys in single
		/// quotes with embedded quotes doubled.
		/// </summary>
		private bool HasDefaultData(ExtendedDataEntity[] dataEntities, ValidateContext validateContext, Context ctx)
		{
			if (dataEntities == null || dataEntities.Length < 1)
			{
				return false;
			}
			Entity entity = base.GetEntity(this.EntityKey, validateContext.BusinessInfo);
			Field field = base.GetField(this.EntityKey, base.Validation.FieldKey, validateContext.BusinessInfo);
			string entryPkFieldName = entity.EntryPkFieldName;
			object pkValue = entity.DynamicObjectType.PrimaryKey.GetValue(dataEntities[0].DataEntity);
			StringBuilder sql = new StringBuilder();
			sql.AppendLine(" select top 1 1 ");
			sql.AppendFormat(" from {0}", field.Entity.TableName);
			sql.AppendLine();
			if (pkValue is ValueType)
			{
				sql.AppendFormat(" where {0}<>{2} and not({1}='0' or {1}='' or {1} is null)", entryPkFieldName, field.FieldName, pkValue);
			}
			else
			{
				sql.AppendFormat(" where {0}<>'{2}' and not({1}='0' or {1}='' or {1} is null)", entryPkFieldName, field.FieldName, Convert.ToString(pkValue).Replace("'", "''"));
			}
			int count = DBUtils.ExecuteScalar<int>(ctx, sql.ToString(), 0, new SqlParam[0]);
			return count == 1;
		}
	}
}
