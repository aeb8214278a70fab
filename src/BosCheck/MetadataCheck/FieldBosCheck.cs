/*
 * Checks each bill and basic-data form's field metadata for design gaps and records one result per
 * sub-check. Cancellation is tested before each form. Each sub-check filters the form's field list
 * and creates a new result that names the form. The result gets an Error, Critical or Fatal type
 * and a message listing the fields only when some field fails. When none fail, the result is still
 * added with its default type and no text. An exception while checking one form is logged, and the
 * loop moves on to the next form.
 */
using Kingdee.BOS.Core.BosCheck;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System;
using System.Linq;
using Kingdee.BOS.Core.Metadata.ControlElement;

namespace Kingdee.BOS.App.Core.BosCheck.MetadataCheck
{
	public class FieldBosCheck : AbstractMetadataBosCheck
	{
		/// <summary>
		/// The constructor sets the name and description that identify this check item.
		/// </summary>
		public FieldBosCheck()
		{
			CheckItem = new BosCheckInfo
			{
				Name = "字段检测",
				Desc = "检查字段是否存在设计缺陷"
			};
		}

		public override void Check()
		{
			base.Check();
			foreach (var metadata in CheckedObjects)
			{
				if (IsCancellationRequested()) return;
				// Forms of any other model type get no results at all.
				if (metadata.ModelTypeId != ModelType.ModelType_Bill && metadata.ModelTypeId != ModelType.ModelType_BasicData) continue;
				try
				{
					// The form Id is the CheckObject on every result produced for this metadata.
					var cNumber = metadata.BusinessInfo.GetForm().Id;
					var result = new BosCheckResult
					{
						CheckObject = cNumber,
						CheckSubItemName = ResManager.LoadKDString("检查【名称】属性是否为空", "00215132030032283", SubSystemType.ANALYSIS)
					};
					// Name is read through the Element cast; a blank name is reported as Error,
					// the mildest level this check uses.
					var invalidFields = metadata.BusinessInfo.GetFieldList().Where(o => ((Element)o).Name.IsNullOrEmptyOrWhiteSpace()).ToList();
					if (!invalidFields.IsEmpty())
					{
						result.CheckResultType = BosCheckInfo.BosCheckResultType.Error;
						result.CheckResult = string.Format(ResManager.LoadKDString("以下字段的【名称】属性为空，会造成运行时某些场景下无法识别字段，如非设计需要，请补齐正确的字段名称：\r\n{0}。", "00215132030032517", SubSystemType.ANALYSIS), GetFieldDisplayName(invalidFields));
					}
					// The result is added even when no field failed, so every checked form records
					// this sub-check.
					this.AddCheckResult(result);

					result = new BosCheckResult
					{
						CheckObject = cNumber,
						CheckSubItemName = ResManager.LoadKDString("检查【字段名】属性是否为空", "00215132030032285", SubSystemType.ANALYSIS)
					};
					// Proxy, radio, base-property, flex-value and amount-display fields are exempt
					// from the FieldName rule; any other field with a blank FieldName is Critical.
					invalidFields = metadata.BusinessInfo.GetFieldList()
						.Where(o =>
						!(o is ProxyField) &&
						!(o is RadioField) &&
						!(o is BasePropertyField) &&
						!(o is FlexValueField) &&
						!(o is AmountDisplayField) &&
						o.FieldName.IsNullOrEmptyOrWhiteSpace()).ToList();
					if (!invalidFields.IsEmpty())
					{
						result.CheckResultType = BosCheckInfo.BosCheckResultType.Critical;
						result.CheckResult = string.Format(ResManager.LoadKDString("以下字段的【字段名】属性为空，会导致该字段的数据无法保存到数据库，如非设计需要，请补齐正确的字段名：\r\n{0}。", "00215132030032518", SubSystemType.ANALYSIS), GetFieldDisplayName(invalidFields));
					}
					this.AddCheckResult(result);

					result = new BosCheckResult
					{
						CheckObject = cNumber,
						CheckSubItemName = ResManager.LoadKDString("检查【绑定实体属性】属性是否为空", "00215132030032287", SubSystemType.ANALYSIS)
					};
					// Only proxy and amount-display fields are exempt from needing a PropertyName.
					invalidFields = metadata.BusinessInfo.GetFieldList()
						.Where(o =>
                        !(o is ProxyField) &&
                        !(o is AmountDisplayField) &&
						o.PropertyName.IsNullOrEmptyOrWhiteSpace()).ToList();
					if (!invalidFields.IsEmpty())
					{
						result.CheckResultType = BosCheckInfo.BosCheckResultType.Critical;
						result.CheckResult = string.Format(ResManager.LoadKDString("以下字段的【绑定实体属性】属性为空，会导致运行时无法获取该字段的数据，如非设计需要，请补齐正确的绑定实体属性：\r\n{0}。", "00215132030032519", SubSystemType.ANALYSIS), GetFieldDisplayName(invalidFields));
					}
					this.AddCheckResult(result);

					result = new BosCheckResult
					{
						CheckObject = cNumber,
						CheckSubItemName = ResManager.LoadKDString("检查【过滤比较符号集】属性是否为空", "00215132030032520", SubSystemType.ANALYSIS)
					};
					// Proxy, radio and color fields are exempt from needing a ConditionType.
					invalidFields = metadata.BusinessInfo.GetFieldList()
						.Where(o =>
						!(o is ProxyField) &&
						!(o is RadioField) &&
						!(o is ColorField) &&
						o.ConditionType.IsNullOrEmptyOrWhiteSpace()).ToList();
					if (!invalidFields.IsEmpty())
					{
						result.CheckResultType = BosCheckInfo.BosCheckResultType.Critical;
						result.CheckResult = string.Format(ResManager.LoadKDString("以下字段的【过滤比较符号集】属性为空，会导致运行时无法使用这些字段进行过滤操作，如非设计需要，请补齐正确的过滤比较符号集：\r\n{0}。", "00215132030032521", SubSystemType.ANALYSIS), GetFieldDisplayName(invalidFields));
					}
					this.AddCheckResult(result);

					// With no layout, this single Fatal result takes the place of the per-field
					// appearance check below.
					if (metadata.LayoutInfos.IsEmpty())
					{
						result = new BosCheckResult
						{
							CheckObject = cNumber,
							CheckSubItemName = ResManager.LoadKDString("检查业务对象的外观元数据是否存在", "00215132030032829", SubSystemType.ANALYSIS),
							CheckResultType = BosCheckInfo.BosCheckResultType.Fatal,
							CheckResult = ResManager.LoadKDString("外观元数据不存在，该元数据已损坏，请及时修复或重建。", "00215132030032830", SubSystemType.ANALYSIS)
						};
						this.AddCheckResult(result);
					}
					else//当外观元数据不存在的时候，下面的都会报 组件应用程序中出现异常空，导致其他检测项无法正常显示
					{
						result = new BosCheckResult
						{
							CheckObject = cNumber,
							CheckSubItemName = ResManager.LoadKDString("检查字段的外观元数据是否存在", "00215132030032831", SubSystemType.ANALYSIS)
						};
						// Each field's Key is looked up in the layout from GetLayoutInfo(). A null
						// appearance marks the field as missing.
						var invalidAppearanceFields = metadata.BusinessInfo.GetFieldList()
                            .Where(o => metadata.GetLayoutInfo().GetAppearance(o.Key) == null).ToArray();
						if (!invalidAppearanceFields.IsEmpty())
						{
							result.CheckResult = string.Format(ResManager.LoadKDString("以下字段的外观元数据不存在，会导致运行时系统异常中断，请及时修复或重建：\r\n{0}。", "00215132030032832", SubSystemType.ANALYSIS), GetFieldDisplayName(invalidAppearanceFields));
							result.CheckResultType = BosCheckInfo.BosCheckResultType.Fatal;
						}
						this.AddCheckResult(result);
					}
				}
				catch (Exception ex)
				{
					// Results already added for this form are kept. Only the rest of its
					// sub-checks are lost.
					this.AddLog(ex);
				}
			}
		}
	}
}
