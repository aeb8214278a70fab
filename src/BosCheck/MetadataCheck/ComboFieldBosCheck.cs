/*
 * Reports drop-down list fields of three exact types whose enumeration setting is unset, on bill
 * and basic-data forms. Fields are selected by comparing their runtime type name with the names
 * held in ComboFieldTypeNames. Each selected field is then tested by type inside a single
 * predicate. Each form with such fields receives one result for the sub-check, a Warning covering
 * the failing fields when any fail.
 */
using System;
using System.Linq;
using Kingdee.BOS.Core.BosCheck;
using Kingdee.BOS.Core.Log;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core.BosCheck.MetadataCheck
{
    /// <summary>
    /// 下拉列表字段检测
    /// </summary>
    public class ComboFieldBosCheck : AbstractMetadataBosCheck
    {
        /// <summary>
        /// Matching is by simple type name, so a subclass with a different name is not selected
        /// even if it derives from one of these types.
        /// </summary>
        private static readonly string[] ComboFieldTypeNames = new string[]
        {
            typeof(ComboField).Name, typeof(MulComboField).Name, typeof(PrivateComboField).Name
        };

        /// <summary>
        /// 初始化 <see cref="ComboFieldBosCheck"/> 类的新实例
        /// </summary>
        public ComboFieldBosCheck()
        {
            CheckItem = new BosCheckInfo
            {
                Name = "下拉列表字段检测",
                Desc = "检查下拉列表字段是否存在设计缺陷"
            };
        }

        /// <summary>
        /// 检测
        /// </summary>
        public override void Check()
        {
            base.Check();

            foreach (var formMetadata in CheckedObjects)
            {
                if (IsCancellationRequested())
                {
                    return;
                }

                if (formMetadata.ModelTypeId == ModelType.ModelType_Bill ||
                    formMetadata.ModelTypeId == ModelType.ModelType_BasicData)
                {
                    try
                    {
                        var formId = formMetadata.BusinessInfo.GetForm().Id;
                        var fields = formMetadata.BusinessInfo.GetFieldList()
                            .Where(o => ComboFieldTypeNames.Contains(o.GetType().Name))
                            .Cast<ComboField>()
                            .ToArray();

                        if (fields.IsEmpty())
                        {
                            continue;
                        }

                        // 检查【枚举类型】属性是否为空
                        var result = new BosCheckResult
                        {
                            CheckObject = formId,
                            CheckSubItemName = ResManager.LoadKDString("检查【枚举类型】属性是否为空", "00215132030032380", SubSystemType.FORM)
                        };
                        var errorFields = fields
                            .Where(o =>
                            {
                                // ComboField and MulComboField fail on a blank EnumType or one
                                // equal to "1"; PrivateComboField is judged on PrivateEnumType
                                // alone, and only a blank value fails it.
                                if ((o.GetType().Name == typeof(ComboField).Name &&
                                        (o.EnumType.IsNullOrEmptyOrWhiteSpace() || o.EnumType == "1")) ||
                                    (o.GetType().Name == typeof(MulComboField).Name &&
                                        (o.EnumType.IsNullOrEmptyOrWhiteSpace() || o.EnumType == "1")) ||
                                    (o.GetType().Name == typeof(PrivateComboField).Name &&
                                        ((PrivateComboField)o).PrivateEnumType.IsNullOrEmptyOrWhiteSpace()))
                                {
                                    return true;
                                }
                                return false;
                            })
                            .ToArray();
                        if (!errorFields.IsEmpty())
                        {
                            // Every failing field goes into this single Warning, however many
                            // there are.
                            result.CheckResultType = BosCheckInfo.BosCheckResultType.Warning;
                            result.CheckResult = string.Format(ResManager.LoadKDString("以下字段的【枚举类型】属性为空，可能会导致运行时下拉列表控件无数据可使用" +
                                    "，请核查后修复：\r\n{0}。",
                                    "00215132030032558", SubSystemType.FORM),
                                GetFieldDisplayName(errorFields));
                        }
                        // Recorded for every form that reaches here, with only the form and
                        // sub-item set when nothing failed.
                        AddCheckResult(result);
                    }
                    catch (Exception ex)
                    {
                        // The exception is logged and the loop continues with the next form.
                        AddLog(ex);
                    }
                }
            }
        }
    }
}
