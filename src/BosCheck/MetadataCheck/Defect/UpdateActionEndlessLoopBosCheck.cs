/*
 * Looks for value-update chains that can assign fields back into themselves. It reports either a
 * field whose update action targets its own key, or a cycle running through several fields. Check
 * starts a depth-first walk from every not-yet-reached field of every entity, keeping one
 * case-insensitive visited set per form so each field is expanded at most once. CheckField treats
 * the parameters of enabled, non-forbidden update actions with action id 0x11 as target field
 * keys. It keeps the current path in relationFields and bounds the walk with a step counter shared
 * by reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core.BosCheck;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core.BosCheck.MetadataCheck.Defect
{
    public class UpdateActionEndlessLoopBosCheck : AbstractMetadataBosCheck
    {
        public UpdateActionEndlessLoopBosCheck()
        {
            this.CheckItem = new BosCheckInfo
            {
                Name = "值更新死循环检查",
                Desc = "检查值更新服务是否有可能存在死循环"
            };
        }

        public override void Check()
        {
            base.Check();
            foreach (FormMetadata metadata in base.CheckedObjects)
            {
                if (base.IsCancellationRequested())
                {
                    return;
                }
                // The visited set is shared by every entity of one form and by the recursion, so a
                // field already reached through another chain is not started again as a root.
                HashSet<string> checkedFieldKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (Kingdee.BOS.Core.Metadata.EntityElement.Entity entity in metadata.BusinessInfo.Entrys)
                {
                    foreach (Field field in entity.Fields)
                    {
                        if (!checkedFieldKeys.Contains(field.Key))
                        {
                            checkedFieldKeys.Add(field.Key);
                            // Each root starts with an empty path and a zero counter, which every
                            // recursive call below it then extends.
                            List<Tuple<string, string, string>> relationFields = new List<Tuple<string, string, string>>();
                            int loopTimes = 0;
                            this.CheckField(field, metadata.BusinessInfo, ref loopTimes, ref relationFields, ref checkedFieldKeys);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Once the counter exceeds 100, new calls do nothing. Every target key examined anywhere
        /// below the root adds one, so one root's walk stops expanding after roughly a hundred
        /// targets.
        /// </summary>
        private void CheckField(Field field, BusinessInfo businessInfo, ref int loopTimes, ref List<Tuple<string, string, string>> relationFields, ref HashSet<string> checkedFieldKeys)
        {
            if (loopTimes <= 100)
            {
                bool hasSameTime = false;
                foreach (FormBusinessService service in field.UpdateActions)
                {
                    if ((service.ActionId == 0x11L) && (service.IsEnabled && !service.IsForbidden))
                    {
                        // The path entry stores the key upper-cased, and comparisons against it
                        // ignore case.
                        Tuple<string, string, string> item = new Tuple<string, string, string>(field.Key.ToUpperInvariant(), field.Name, service.Description);
                        relationFields.Add(item);
                        foreach (string str in service.GetParameters())
                        {
                            loopTimes++;
                            // A target equal to the field's own key is a direct self-assignment.
                            // It is reported with the single-field message, and the action's
                            // remaining targets are skipped.
                            if (StringUtils.EqualsIgnoreCase(str, field.Key))
                            {
                                this.AddCheckErrorResult(businessInfo.GetForm().Id, field.Name, service.Description);
                                hasSameTime = true;
                                break;
                            }
                            Field assignField = businessInfo.GetField(str);
                            if (assignField != null)
                            {
                                // A target already on the path closes a cycle, and the whole path
                                // is reported. Example: A assigns B and B assigns A; from root A
                                // the path is [A], recursing into B gives [A, B], and B's target A
                                // is found on the path, so the message lists A and B.
                                if (relationFields.Any<Tuple<string, string, string>>(f => StringUtils.EqualsIgnoreCase(f.Item1, assignField.Key)))
                                {
                                    this.AddCheckErrorResult(businessInfo.GetForm().Id, relationFields);
                                    hasSameTime = true;
                                    break;
                                }
                                else if (!checkedFieldKeys.Contains(assignField.Key))
                                {
                                    // Marking before recursing stops a field from being expanded
                                    // twice; a target without any update actions is marked but not
                                    // followed.
                                    checkedFieldKeys.Add(assignField.Key);
                                    if (assignField.UpdateActions.Any<FormBusinessService>())
                                    {
                                        this.CheckField(assignField, businessInfo, ref loopTimes, ref relationFields, ref checkedFieldKeys);
                                    }
                                }
                            }
                        }
                        if (!hasSameTime)
                        {
                            // Without a finding, the entry is popped so the path holds only the
                            // current chain; after a finding, it is left in place.
                            relationFields.Remove(item);
                        }
                    }
                    // A finding ends this call and skips the field's remaining update actions,
                    // while the caller's loop continues with its next target.
                    if (hasSameTime)
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Reports one field whose update action assigns its own key; the sub-item name appends a
        /// note that only assignment relations are analysed, without preconditions.
        /// </summary>
        private void AddCheckErrorResult(string formId, string fieldName, string actionDesc)
        {
            BosCheckResult item = new BosCheckResult
            {
                CheckObject = formId,
                CheckSubItemName = ResManager.LoadKDString("检查字段值更新事件是否有可能存在死循环", "0151515155404000023017", SubSystemType.BASE) + ResManager.LoadKDString("(该检测仅对赋值公式的关系进行检查，不考虑与前提条件的组合，仅供开发人员分析参考。)", "0151515155404000024523", SubSystemType.BASE),
                CheckResultType = BosCheckInfo.BosCheckResultType.Error,
                CheckResult = string.Format(ResManager.LoadKDString("字段【{0}】的值更新事件【{1}】有可能存在死循环。", "0151515155404000023018", SubSystemType.BASE), fieldName, actionDesc)
            };
            base.AddCheckResult(item);
        }

        private void AddCheckErrorResult(string formId, List<Tuple<string, string, string>> relationFields)
        {
            // Joins the field name and action description of each path entry, in path order, with
            // the enumeration comma to form the cycle message.
            string updateActionDesc = string.Join("、", from f in relationFields select string.Format("字段【{0}】的值更新事件【{1}】", f.Item2, f.Item3));
            BosCheckResult item = new BosCheckResult
            {
                CheckObject = formId,
                CheckSubItemName = ResManager.LoadKDString("检查字段值更新事件是否有可能存在死循环", "0151515155404000023017", SubSystemType.BASE) + ResManager.LoadKDString("(该检测仅对赋值公式的关系进行检查，不考虑与前提条件的组合，仅供开发人员分析参考。)", "0151515155404000024523", SubSystemType.BASE),
                CheckResultType = BosCheckInfo.BosCheckResultType.Error,
                CheckResult = string.Format(ResManager.LoadKDString("{0}之间的值更新事件有可能存在死循环。", "0151515155404000024524", SubSystemType.BASE), updateActionDesc)
            };
            base.AddCheckResult(item);
        }
    }
}
