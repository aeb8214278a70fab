/*
 * Runs several design checks on the entities and table-backed fields of each bill or basic-data
 * form. For each form it reports entities with a blank table name or a blank ORM entity name. It
 * then gathers table names from entities and from group, multi-select base-data and multi-select
 * assistant fields into one case-insensitive map and warns about any name used more than once.
 * Finally it reports group-column settings whose field keys are not found on the form. The checks
 * share one try block per form, so an exception stops the remaining checks for that form only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Util;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.BosCheck;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.GroupElement;

namespace Kingdee.BOS.App.Core.BosCheck.MetadataCheck
{
    /// <summary>
    /// 检查实体是否存在设计缺陷
    /// </summary>
    public class EntityBosCheck : AbstractMetadataBosCheck
    {
        /// <summary>
        /// 构造函数，必须定义CheckItem属性。
        /// </summary>
        public EntityBosCheck()
        {
            // Sets the name and description that the base class shows for this check.
            base.CheckItem = new BosCheckInfo
            {
                Name = "实体检测",
                Desc = "检查实体是否存在设计缺陷"
            };
        }

        /// <summary>
        /// 在Check方法中，利用AddCheckResult方法添加检查结果，
        /// 出现异常时利用AddLog方法来记录错误日志。
        /// </summary>
        public override void Check()
        {
            // Runs the base class's shared setup before the forms are scanned.
            base.Check();
            // 待检查的单据类型
            foreach (FormMetadata item in CheckedObjects)
            {
                // Cancellation is tested only between forms, never in the middle of a form's
                // checks.
                if (IsCancellationRequested())
                {
                    // 检查被取消
                    return;
                }

                // 只检查普通单据和打印模板
                if (item.ModelTypeId == ModelType.ModelType_Bill
                    || item.ModelTypeId == ModelType.ModelType_BasicData)
                {
                    try
                    {
                        // Every result from this form is keyed by this form id.
                        var formId = item.BusinessInfo.GetForm().Id;
                        // 检查实体的表名属性是否为空
                        var result = new BosCheckResult
                        {
                            CheckObject = formId,
                            CheckSubItemName = ResManager.LoadKDString("检查【表名】属性是否为空", "00215132030032206", SubSystemType.BOS)
                        };
                        // Whitespace-only table names count as blank, the same as null or empty
                        // ones.
                        var entitys = item.BusinessInfo.Entrys.Where(o => o.TableName.IsNullOrEmptyOrWhiteSpace()).ToList();
                        if (!entitys.IsEmpty())
                        {
                            result.CheckResultType = BosCheckInfo.BosCheckResultType.Error;
                            result.CheckResult = string.Format(ResManager.LoadKDString("以下实体的【表名】属性为空，不设置表名会导致实体数据无法保存到数据库，如非设计需要，请补齐正确的表名：\r\n{0}。", "00215132030032510", SubSystemType.BOS), GetEntityDisplayName(entitys));
                        }
                        // This result is added even when no entity is blank, in which case its
                        // type and message are left unset.
                        AddCheckResult(result);

                        // 检查实体的ORM实体名属性是否为空
                        result = new BosCheckResult()
                        {
                            CheckObject = formId,
                            CheckSubItemName = ResManager.LoadKDString("检查【ORM实体名】属性是否为空", "00215132030032275", SubSystemType.BOS)
                        };
                        // The same blank test is applied to EntryName, the ORM entity name.
                        entitys = item.BusinessInfo.Entrys.Where(o => o.EntryName.IsNullOrEmptyOrWhiteSpace()).ToList();
                        if (!entitys.IsEmpty())
                        {
                            result.CheckResultType = BosCheckInfo.BosCheckResultType.Error;
                            result.CheckResult = string.Format(ResManager.LoadKDString("以下实体的【ORM实体名】属性为空，不设置ORM实体名会导致运行时无法加载实体数据，如非设计需要，请补齐正确的ORM实体名：\r\n{0}。", "00215132030032511", SubSystemType.BOS), GetEntityDisplayName(entitys));
                        }
                        // Like the table-name result, this one is added whether or not any entity
                        // was found.
                        AddCheckResult(result);

                        // 检查表名是否重复
                        var tables = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
                        // Entities whose EntityType is 2 are left out of the duplicate-table map,
                        // as are entities with a blank table name.
                        foreach (var entity in item.BusinessInfo.Entrys)
                        {
                            if (!entity.TableName.IsNullOrEmptyOrWhiteSpace() && entity.EntityType != 2)
                            {
                                // Because the map ignores case, "T_A" and "t_a" go into the same
                                // list and count as a duplicate.
                                AppendTable(tables, entity.TableName, GetEntityDisplayName(entity));
                            }
                        }
                        // 检查分组字段
                        var groupFields = item.BusinessInfo.GetFieldList().OfType<GroupField>().Where(o => !o.TableName.IsNullOrEmptyOrWhiteSpace()).ToArray();
                        if (!groupFields.IsEmpty())
                        {
                            foreach (var field in groupFields)
                            {
                                // The field's display name is stored so that the message can list
                                // which items share the table.
                                AppendTable(tables, field.TableName, GetFieldDisplayName(field));
                            }
                        }
                        // 检查多选基础资料
                        var mulBaseDataFields = item.BusinessInfo.GetFieldList().OfType<MulBaseDataField>().Where(o => !o.TableName.IsNullOrEmptyOrWhiteSpace()).ToArray();
                        if (!mulBaseDataFields.IsEmpty())
                        {
                            foreach (var field in mulBaseDataFields)
                            {
                                AppendTable(tables, field.TableName, GetFieldDisplayName(field));
                            }
                        }
                        // 检查多选辅助资料
                        var mulAssistantFields = item.BusinessInfo.GetFieldList().OfType<MulAssistantField>().Where(o => !o.TableName.IsNullOrEmptyOrWhiteSpace()).ToArray();
                        if (!mulAssistantFields.IsEmpty())
                        {
                            foreach (var field in mulAssistantFields)
                            {
                                AppendTable(tables, field.TableName, GetFieldDisplayName(field));
                            }
                        }
                        // A fresh result object is created, so the earlier results already added
                        // are not changed.
                        result = new BosCheckResult
                        {
                            CheckObject = formId,
                            CheckSubItemName = ResManager.LoadKDString("检查是否存在重复表名", "00215132030032354", SubSystemType.BOS)
                        };
                        // Only names with two or more owners are reported; for example, two
                        // entities and one group field on table X give one entry listing all
                        // three.
                        var tableFragments = tables.Where(o => o.Value.Count > 1).ToArray();
                        if (!tableFragments.IsEmpty())
                        {
                            // Each duplicate table becomes one line with its owners joined by
                            // commas, and the lines are joined with semicolons.
                            var message = string.Join("；\r\n", tableFragments.Select(o => string.Format(ResManager.LoadKDString("表名：{0}，重复项：{1}", "00215132030032356", SubSystemType.BOS), o.Key, string.Join("，", o.Value))));
                            // Duplicate tables are reported with the Wran result type, while blank
                            // names are reported as Error.
                            result.CheckResultType = BosCheckInfo.BosCheckResultType.Wran;
                            result.CheckResult = string.Format(ResManager.LoadKDString("存在重复表名，会导致不同实体的数据存入相同的表，造成数据错乱，如非设计需要，请消除重复项：\r\n{0}。", "00215132030032512", SubSystemType.BOS), message);
                        }
                        // As with the earlier checks, this result is added even when no duplicates
                        // exist.
                        AddCheckResult(result);

                        // 检查分组列中配置的字段是否在业务对象中存在
                        foreach (var entity in item.BusinessInfo.Entrys)
                        {
                            // Entities without GroupColumnInfo are skipped entirely.
                            if (entity.GroupColumnInfo != null)
                            {
                                // The set ignores case and drops repeats, so a key missing from
                                // several column lists is reported once.
                                var fieldKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                                if (entity.GroupColumnInfo.GroupColumns != null && entity.GroupColumnInfo.GroupColumns.Count > 0)
                                {
                                    foreach (var column in entity.GroupColumnInfo.GroupColumns)
                                    {
                                        // A key counts as missing when GetField finds no field
                                        // anywhere in the business info, not only in this entity.
                                        if (item.BusinessInfo.GetField(column.FieldKey) == null)
                                        {
                                            fieldKeys.Add(column.FieldKey);
                                        }
                                    }
                                }
                                // Sub-columns are tested in the same way as the main group
                                // columns.
                                if (entity.GroupColumnInfo.GroupSubColumns != null && entity.GroupColumnInfo.GroupSubColumns.Count > 0)
                                {
                                    foreach (var column in entity.GroupColumnInfo.GroupSubColumns)
                                    {
                                        if (item.BusinessInfo.GetField(column.FieldKey) == null)
                                        {
                                            fieldKeys.Add(column.FieldKey);
                                        }
                                    }
                                }
                                // Sum columns are tested in the same way, into the same set.
                                if (entity.GroupColumnInfo.GroupSumColumns != null && entity.GroupColumnInfo.GroupSumColumns.Count > 0)
                                {
                                    foreach (var column in entity.GroupColumnInfo.GroupSumColumns)
                                    {
                                        if (item.BusinessInfo.GetField(column.FieldKey) == null)
                                        {
                                            fieldKeys.Add(column.FieldKey);
                                        }
                                    }
                                }
                                // Unlike the checks above, a result is added here only when at
                                // least one key is missing, and there is one result per affected
                                // entity.
                                if (fieldKeys.Count > 0)
                                {
                                    result = new BosCheckResult
                                    {
                                        CheckObject = formId,
                                        CheckSubItemName = ResManager.LoadKDString("检查分组列中的字段是否存在", "00215132030032422", SubSystemType.BOS)
                                    };

                                    result.CheckResultType = BosCheckInfo.BosCheckResultType.Error;
                                    result.CheckResult = string.Format(ResManager.LoadKDString("{0}的分组列中的以下字段在当前业务对象中不存在，会导致分组列设置无效，请核查后修复：\r\n{1}。", "00215132030032522", SubSystemType.BOS), GetEntityDisplayName(entity), GetDisplayName(fieldKeys.ToArray()));
                                    AddCheckResult(result);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // The exception is logged and the loop moves on to the next form.
                        AddLog(ex);
                    }
                }
            }
        }

        /// <summary>
        /// 追加表
        /// </summary>
        /// <param name="tables">[表名，[检查结果1，检查结果2，……]]</param>
        /// <param name="key">表名</param>
        /// <param name="value">检查结果</param>
        private void AppendTable(Dictionary<string, List<string>> tables, string key, string value)
        {
            // Creates a one-item list the first time a table name is seen and appends on later
            // sightings, so the list length equals the number of owners.
            if (!tables.ContainsKey(key))
            {
                tables[key] = new List<string> { value };
            }
            else
            {
                tables[key].Add(value);
            }
        }
    }
}
