/*
 * Checks the bound property names of fields in each entity of bill and basic-data forms in three
 * ways. It finds names repeated with case ignored, names that clash with a fixed set of reserved
 * names, and names that clash with implied names formed by adding "_Id" to base-data fields or
 * "_Tag" to large-text fields. Every finding is a BAD result. Duplicates give one result per name,
 * reserved clashes one per reserved name, and implied clashes one per entity. An exception in one
 * form is logged and the next form is checked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.App.Core;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.BosCheck;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core.BosCheck.MetadataCheck
{
    /// <summary>
    /// 检查实体属性名称是否唯一
    /// </summary>
    public class PropertyNameUniqueBosCheck : AbstractMetadataBosCheck
    {
        public PropertyNameUniqueBosCheck()
        {
            CheckItem = new BosCheckInfo()
            {
                Name = "绑定实体属性唯一性检测",
                Desc = "检查实体的字段的绑定实体属性在当前实体中是否唯一"
            };
        }

        public override void Check()
        {
            base.Check();
            foreach (FormMetadata formMetadata in CheckedObjects)
            {
                if (IsCancellationRequested())
                {
                    break;
                }
                // Only bill and basic-data forms are checked; other model types are skipped.
                if (((AbstractBusinessMetadata)formMetadata).ModelTypeId != ModelType.ModelType_Bill && ((AbstractBusinessMetadata)formMetadata).ModelTypeId != ModelType.ModelType_BasicData)
                {
                    continue;
                }
                try
                {
                    string formPkId = formMetadata.BusinessInfo.GetForm().Id;

                    List<Kingdee.BOS.Core.Metadata.EntityElement.Entity> entrys = formMetadata.BusinessInfo.Entrys;
                    foreach (Kingdee.BOS.Core.Metadata.EntityElement.Entity entry in entrys)
                    {
                        // Here radio fields are excluded, where the field-name check excludes
                        // multi-language text fields; proxy fields and blank names are left out in
                        // both checks.
                        var similarFields = (from g in entry.Fields.Where((Field o) => !(o is ProxyField) && !(o is RadioField) && !o.PropertyName.IsNullOrEmptyOrWhiteSpace()).Select((Field o) => o.PropertyName.ToUpperInvariant()).GroupBy((string g) => g)
                                             where g.Count() > 1
                                             select g).ToArray();

                        foreach (var group in similarFields)
                        {
                            // Matches against all fields of the entry, so fields excluded from the
                            // count above can still appear in the list if their name matches.
                            var result = entry.Fields.Where(o => o.PropertyName.EqualsIgnoreCase(group.Key)).ToList();

                            var checkResult = new BosCheckResult()
                            {
                                CheckObject = formPkId,
                                CheckSubItemName = ResManager.LoadKDString("检查【绑定实体属性】名称是否唯一", "00215132030032593", SubSystemType.BOS, new object[0])
                            };
                            checkResult.CheckResultType = BosCheckInfo.BosCheckResultType.BAD;
                            checkResult.CheckResult = string.Format(ResManager.LoadKDString("以下字段的【绑定实体属性】都被设置成【{0}】，实体属性名称重复可能会导致运行时数据错乱，如非设计需要，请消除重复项：\r\n{1}。", "00215132030032594", SubSystemType.BOS, new object[0]), result[0].PropertyName, GetFieldDisplayName(result));
                            AddCheckResult(checkResult);
                        }

                        // 如果绑定实体属性和系统默认属性名称冲突
                        foreach (string systemDefaultPropertyName in SystemDefaultPropertyNames)
                        {
                            // Runs against every field of the entry with no type filter, so a
                            // proxy or radio field named "Id" is reported too.
                            var result = entry.Fields.Where(o => o.PropertyName.EqualsIgnoreCase(systemDefaultPropertyName)).ToArray();

                            if (!result.IsEmpty())
                            {
                                var checkResult = new BosCheckResult()
                                {
                                    CheckObject = formPkId,
                                    CheckSubItemName = ResManager.LoadKDString("检查【绑定实体属性】名称是否和系统预置名称冲突", "00215132030032595", SubSystemType.BOS, new object[0])
                                };
                                checkResult.CheckResultType = BosCheckInfo.BosCheckResultType.BAD;
                                checkResult.CheckResult = string.Format(ResManager.LoadKDString("以下字段的【绑定实体属性】名称和系统预置名称【{0}】冲突，可能会导致运行时数据错乱，如非设计需要，请消除此冲突：\r\n{1}。", "00215132030032596", SubSystemType.BOS, new object[0]), systemDefaultPropertyName, GetFieldDisplayName(result));
                                AddCheckResult(checkResult);
                            }
                        }

                        // 如果绑定实体属性和系统的隐式属性名称冲突
                        var bizPrefix = entry.Fields;
                        // Collects the names the system implies for certain fields. For example, a
                        // base-data field with property "Material" implies "Material_Id", and a
                        // large text field "Remark" implies "Remark_Tag".
                        var specialPropertyNames = new HashSet<string>();
                        // OfType also matches subclasses of BaseDataField, so derived base-data
                        // field types imply "_Id" names as well.
                        var baseDataList = bizPrefix.OfType<BaseDataField>().Where(o => !o.PropertyName.IsNullOrEmptyOrWhiteSpace()).Select(o => o.PropertyName + "_Id").ToList();
                        var largeTextList = bizPrefix.Where(o => o is LargeRichTextField || o is LargeTextField).Where(o => !o.PropertyName.IsNullOrEmptyOrWhiteSpace()).Select(o => o.PropertyName + "_Tag").ToList();
                        baseDataList.ForEach(o => specialPropertyNames.Add(o));
                        largeTextList.ForEach(o => specialPropertyNames.Add(o));

                        // The set's default comparer is case-sensitive, so only a field whose
                        // property name is exactly "Material_Id" matches that implied name.
                        var implicitNameClashes = bizPrefix.Where(o => specialPropertyNames.Contains(o.PropertyName)).ToList();

                        // All fields with implied-name clashes in the entry are listed together in
                        // a single result.
                        if (implicitNameClashes.Count > 0)
                        {
                            var checkResult = new BosCheckResult()
                            {
                                CheckObject = formPkId,
                                CheckSubItemName = ResManager.LoadKDString("检测【绑定实体属性】名称是否和系统的隐性实体属性名称冲突", "00215132030032597", SubSystemType.BOS, new object[0])
                            };
                            checkResult.CheckResultType = BosCheckInfo.BosCheckResultType.BAD;
                            checkResult.CheckResult = string.Format(ResManager.LoadKDString("以下字段的【绑定实体属性】名称和系统的隐性实体属性名称冲突，可能会导致运行时数据错乱，【_Id】、【_Tag】等特殊字符不能用于【绑定实体属性】名称的后缀，如非设计需要，请消除此冲突：\r\n{0}。", "00215132030032598", SubSystemType.BOS, new object[0]), GetFieldDisplayName(implicitNameClashes));
                            AddCheckResult(checkResult);
                        }
                    }
                }
                catch (Exception e)
                {
                    AddLog(e);
                    continue;
                }
            }
        }

        #region 系统默认的属性名称
        /// <summary>
        /// 系统默认的属性名称
        /// </summary>
        private static readonly HashSet<string> SystemDefaultPropertyNames = new HashSet<string>
        {
            "Id",
            "msterID",
            "MultiLanguageText"
        };
        #endregion
    }
}
