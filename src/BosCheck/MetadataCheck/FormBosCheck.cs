/*
 * Runs design checks over form metadata whose model type is 100 or 400 and records a
 * BosCheckResult for each sub-check. Check walks CheckedObjects in order and stops early on a
 * cancellation request. For each form it reads BusinessInfo to test that configured field keys
 * resolve to fields, and that referenced objects exist in the current data center via
 * FormDBUtils.ExistsObjectType. Some sub-checks add a result on every run, with a severity and
 * message only when something is wrong; others add a result only on failure. Every result uses the
 * form's Id as its check object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.BosCheck;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core.BosCheck.MetadataCheck
{
    /// <summary>
    /// 系统表单检测
    /// </summary>
    public class FormBosCheck : AbstractMetadataBosCheck
    {
        /// <summary>
        /// Sets CheckItem, which names and describes this check; these strings are literals, unlike
        /// the sub-item names below, which are loaded through ResManager.
        /// </summary>
        public FormBosCheck()
        {
            this.CheckItem = new BosCheckInfo()
            {
                Name = "表单检测",
                Desc = "检查表单是否存在设计缺陷"
            };
        }

        public override void Check()
        {
            base.Check();
            // The foreach casts each element of CheckedObjects to FormMetadata, and that cast sits
            // outside the try block below, so a failing cast ends the whole check rather than just
            // one form.
            foreach (FormMetadata formMetadata in (IEnumerable)this.CheckedObjects)
            {
                // Cancellation is tested once per form, before its sub-checks run; returning keeps
                // the results already added for earlier forms and skips the remaining forms, while
                // a form already in progress finishes all its sub-checks.
                if (this.IsCancellationRequested())
                {
                    return;
                }
                // Forms whose ModelTypeId is neither 100 nor 400 get no results at all. Later
                // branches split on the same two values: 100 adds the FormIdFieldName and
                // BillTypePara checks, and 400 adds the organisation, number and name checks.
                if (formMetadata.ModelTypeId.Equals(100) || formMetadata.ModelTypeId.Equals(400))
                {
                    // The try covers every sub-check of one form: an exception goes to AddLog,
                    // results added before it stay, the rest of this form's sub-checks are
                    // skipped, and the loop moves on to the next form.
                    try
                    {
                        string fmid = formMetadata.BusinessInfo.GetForm().Id;
                        // This result is added whatever the outcome; when the status field is set
                        // and resolves, CheckResultType and CheckResult keep the values the new
                        // object was created with.
                        BosCheckResult result = new BosCheckResult
                        {
                            CheckObject = fmid,
                            CheckSubItemName = ResManager.LoadKDString("检查单据状态字段是否存在", "00215132030032414", SubSystemType.BOS, new object[0])
                        };
                        string documentStatusFieldKey = formMetadata.BusinessInfo.GetForm().DocumentStatusFieldKey;
                        // A blank key is only a Warning, while a key that GetField cannot resolve
                        // is an Error; the number and name fields further down use the same split.
                        if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(documentStatusFieldKey))
                        {
                            result.CheckResultType = BosCheckInfo.BosCheckResultType.Warning;
                            result.CheckResult = ResManager.LoadKDString("单据状态字段未设置，与单据状态相关的功能将无法正常使用，请核查后修复。", "00215132030032618", SubSystemType.BOS, new object[0]);
                        }
                        else if (formMetadata.BusinessInfo.GetField(documentStatusFieldKey) == null)
                        {
                            result.CheckResultType = BosCheckInfo.BosCheckResultType.Error;
                            result.CheckResult = string.Format(ResManager.LoadKDString("单据状态字段【{0}】在当前业务对象中不存在，与单据状态相关的功能将无法正常使用，请核查后修复。", "00215132030032619", SubSystemType.BOS, new object[0]), documentStatusFieldKey);
                        }
                        this.AddCheckResult(result);
                        // Unlike the status field, FormIdFieldName is only tested for being blank;
                        // a non-blank key is never looked up, so in that case the result is added
                        // with no type or message set.
                        if (formMetadata.ModelTypeId.Equals(100))
                        {
                            // result is reassigned to a fresh object before each sub-check, so
                            // each AddCheckResult call receives its own instance.
                            result = new BosCheckResult
                            {
                                CheckObject = fmid,
                                CheckSubItemName = ResManager.LoadKDString("检查单据类型字段是否存在", "00215132030032413", SubSystemType.BOS, new object[0])
                            };
                            string formIdFieldName = formMetadata.BusinessInfo.GetForm().FormIdFieldName;
                            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(formIdFieldName))
                            {
                                result.CheckResultType = BosCheckInfo.BosCheckResultType.Warning;
                                result.CheckResult = ResManager.LoadKDString("单据类型字段未设置，与单据类型字段相关的功能将无法正常使用，请核查后修复。", "00215132030032620", SubSystemType.BOS, new object[0]);
                            }
                            this.AddCheckResult(result);
                        }
                        // The organisation checks need all three conditions: model type 400,
                        // IsBaseDataTypeControl on the form, and a context that is not the
                        // standard edition; otherwise neither result is added. Here a blank key
                        // and an unresolved key are both reported as Error.
                        if (formMetadata.ModelTypeId.Equals(400) && formMetadata.BusinessInfo.GetForm().IsBaseDataTypeControl && !base.CheckContext.Context.IsStandardEdition())
                        {
                            result = new BosCheckResult
                            {
                                CheckObject = fmid,
                                CheckSubItemName = ResManager.LoadKDString("检查创建组织字段是否存在", "00215132030032416", SubSystemType.BOS, new object[0])
                            };
                            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(formMetadata.BusinessInfo.GetForm().CreateOrgFieldKey))
                            {
                                result.CheckResultType = BosCheckInfo.BosCheckResultType.Error;
                                result.CheckResult = ResManager.LoadKDString("创建组织字段未设置，分配型基础资料的创建和分配功能将无法正常使用，请核查后修复。", "00215132030032621", SubSystemType.BOS, new object[0]);
                            }
                            else if (formMetadata.BusinessInfo.GetField(formMetadata.BusinessInfo.GetForm().CreateOrgFieldKey) == null)
                            {
                                result.CheckResultType = BosCheckInfo.BosCheckResultType.Error;
                                result.CheckResult = string.Format(ResManager.LoadKDString("创建组织字段【{0}】在当前业务对象中不存在，分配型基础资料的创建和分配功能将无法正常使用，请核查后修复。", "00215132030032539", SubSystemType.BOS, new object[0]), formMetadata.BusinessInfo.GetForm().CreateOrgFieldKey);
                            }
                            this.AddCheckResult(result);
                            // The use-organisation check mirrors the create-organisation one and
                            // is added even when the create-organisation check failed.
                            result = new BosCheckResult
                            {
                                CheckObject = fmid,
                                CheckSubItemName = ResManager.LoadKDString("检查使用组织字段是否存在", "00215132030032418", SubSystemType.BOS, new object[0])
                            };
                            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(formMetadata.BusinessInfo.GetForm().UseOrgFieldKey))
                            {
                                result.CheckResultType = BosCheckInfo.BosCheckResultType.Error;
                                result.CheckResult = ResManager.LoadKDString("使用组织字段未设置，分配型基础资料的创建和分配功能将无法正常使用，请核查后修复。", "00215132030032622", SubSystemType.BOS, new object[0]);
                            }
                            else if (formMetadata.BusinessInfo.GetField(formMetadata.BusinessInfo.GetForm().UseOrgFieldKey) == null)
                            {
                                result.CheckResultType = BosCheckInfo.BosCheckResultType.Error;
                                result.CheckResult = string.Format(ResManager.LoadKDString("使用组织字段【{0}】在当前业务对象中不存在，分配型基础资料的创建和分配功能将无法正常使用，请核查后修复。", "00215132030032541", SubSystemType.BOS, new object[0]), formMetadata.BusinessInfo.GetForm().UseOrgFieldKey);
                            }
                            this.AddCheckResult(result);
                        }
                        // Keeps BaseDataField instances whose runtime type name differs from
                        // BaseDataField, which drops plain BaseDataField objects, and also drops
                        // AssistantField instances; only fields with a non-blank ControlFieldKey
                        // are tested.
                        foreach (BaseDataField field in formMetadata.BusinessInfo.GetFieldList().OfType<BaseDataField>().Where(o => o.GetType().Name != typeof(BaseDataField).Name && !(o is AssistantField) && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(o.ControlFieldKey)))
                        {
                            // The control key is matched against every field's Key with
                            // EqualsIgnoreCase rather than GetField, so a ControlFieldKey of
                            // FOrgId is satisfied by a field keyed forgid. The field list is
                            // scanned once per tested field, and each missing control field yields
                            // its own Error result.
                            if (!formMetadata.BusinessInfo.GetFieldList().Any(o => o.Key.EqualsIgnoreCase(field.ControlFieldKey)))
                            {
                                result = new BosCheckResult
                                {
                                    CheckObject = fmid,
                                    CheckSubItemName = ResManager.LoadKDString("检查控制字段是否存在", "00215132030032420", SubSystemType.BOS, new object[0])
                                };
                                result.CheckResultType = BosCheckInfo.BosCheckResultType.Error;
                                result.CheckResult = string.Format(ResManager.LoadKDString("{0}的控制字段【{1}】在当前业务对象中不存在，会导致字段父子关系失效，数据范围失控等异常，请核查后修复。", "00215132030032523", SubSystemType.BOS, new object[0]), this.GetFieldDisplayName(field), field.ControlFieldKey);
                                this.AddCheckResult(result);
                            }
                        }
                        // Missing sort fields are collected first and reported in a single result;
                        // nothing is added when the setting is blank or every key resolves.
                        if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(formMetadata.BusinessInfo.GetForm().ListSortField))
                        {
                            // OrdinalIgnoreCase makes keys that differ only in case, such as FDate
                            // and fdate, appear once in the message.
                            HashSet<string> notExistListDefaultSortFields = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                            // Entries are comma separated and the key is the first space-separated
                            // token of each, so FDate DESC,FBillNo yields the keys FDate and
                            // FBillNo; an empty entry, as in FDate,,FBillNo, is dropped by
                            // RemoveEmptyEntries.
                            string[] sortFields = formMetadata.BusinessInfo.GetForm().ListSortField.Split(new string[]
                            {
                                ","
                            }, StringSplitOptions.RemoveEmptyEntries);
                            foreach (string sortField in sortFields)
                            {
                                // An entry made only of spaces leaves no token, so indexing [0]
                                // throws and the catch below ends this form's remaining
                                // sub-checks.
                                string sortFieldKey = sortField.Split(new string[]
                                {
                                    " "
                                }, StringSplitOptions.RemoveEmptyEntries)[0].Trim();
                                if (formMetadata.BusinessInfo.GetField(sortFieldKey) == null)
                                {
                                    notExistListDefaultSortFields.Add(sortFieldKey);
                                }
                            }
                            if (notExistListDefaultSortFields.Count > 0)
                            {
                                result = new BosCheckResult
                                {
                                    CheckObject = fmid,
                                    CheckSubItemName = ResManager.LoadKDString("检查列表默认排序字段中的字段是否存在", "00215132030032424", SubSystemType.BOS, new object[0])
                                };
                                result.CheckResultType = BosCheckInfo.BosCheckResultType.Error;
                                result.CheckResult = string.Format(ResManager.LoadKDString("以下列表默认排序字段在当前业务对象中不存在，将导致列表默认排序设置无效，请核查后修复：\r\n{0}。", "00215132030032529", SubSystemType.BOS, new object[0]), this.GetDisplayName(notExistListDefaultSortFields.ToArray<string>()));
                                this.AddCheckResult(result);
                            }
                        }
                        // ListFormatConditions is passed to the same IsNullOrEmptyOrWhiteSpace
                        // helper as the string settings, and its entries are walked only when that
                        // helper returns false.
                        if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(formMetadata.BusinessInfo.GetForm().ListFormatConditions))
                        {
                            HashSet<string> notExistListFormatConditionFields = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                            // Each condition can contribute three kinds of key: its own Key, the
                            // Key of each FormatConditionAdv when that list is non-null, and its
                            // ColorField. Blank keys are ignored, and all unresolved keys share
                            // one Error result.
                            foreach (FormatCondition formatCondition in formMetadata.BusinessInfo.GetForm().ListFormatConditions)
                            {
                                if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(formatCondition.Key) && formMetadata.BusinessInfo.GetField(formatCondition.Key) == null)
                                {
                                    notExistListFormatConditionFields.Add(formatCondition.Key);
                                }
                                if (formatCondition.FormatConditionAdvs != null)
                                {
                                    formatCondition.FormatConditionAdvs.ForEach(delegate(FormatConditionAdv a)
                                    {
                                        if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(a.Key) && formMetadata.BusinessInfo.GetField(a.Key) == null)
                                        {
                                            notExistListFormatConditionFields.Add(a.Key);
                                        }
                                    });
                                }
                                if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(formatCondition.ColorField) && formMetadata.BusinessInfo.GetField(formatCondition.ColorField) == null)
                                {
                                    notExistListFormatConditionFields.Add(formatCondition.ColorField);
                                }
                            }
                            if (notExistListFormatConditionFields.Count > 0)
                            {
                                result = new BosCheckResult
                                {
                                    CheckObject = fmid,
                                    CheckSubItemName = ResManager.LoadKDString("检查列表条件格式化配置中的字段是否存在", "00215132030032530", SubSystemType.BOS, new object[0])
                                };
                                result.CheckResultType = BosCheckInfo.BosCheckResultType.Error;
                                result.CheckResult = string.Format(ResManager.LoadKDString("列表条件格式化配置中的以下字段在当前业务对象中不存在，将导致列表条件格式化设置无效，请核查后修复：\r\n{0}。", "00215132030032531", SubSystemType.BOS, new object[0]), this.GetDisplayName(notExistListFormatConditionFields.ToArray<string>()));
                                this.AddCheckResult(result);
                            }
                        }
                        string parameterObjectId = formMetadata.BusinessInfo.GetForm().ParameterObjectId;
                        // The parameter object is looked up in the current data center through the
                        // check context. A blank id and an existing object both add nothing; only
                        // a missing object adds an Error.
                        if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(parameterObjectId) && !FormDBUtils.ExistsObjectType(base.CheckContext.Context, parameterObjectId))
                        {
                            result = new BosCheckResult
                            {
                                CheckObject = fmid,
                                CheckSubItemName = ResManager.LoadKDString("检查用户参数对象是否存在", "00215132030032428", SubSystemType.BOS, new object[0])
                            };
                            result.CheckResultType = BosCheckInfo.BosCheckResultType.Error;
                            result.CheckResult = string.Format(ResManager.LoadKDString("用户参数对象【{0}】在当前数据中心不存在，将导致运行时无法读取用户参数，请核查后修复。", "00215132030032532", SubSystemType.BOS, new object[0]), parameterObjectId);
                            this.AddCheckResult(result);
                        }
                        // The filter-object and list-object results are added for every form of
                        // either model type, even when the referenced object exists.
                        result = new BosCheckResult
                        {
                            CheckObject = fmid,
                            CheckSubItemName = ResManager.LoadKDString("检查过滤窗口业务对象是否存在", "00215132030032430", SubSystemType.BOS, new object[0])
                        };
                        string filterObject = formMetadata.BusinessInfo.GetForm().FilterObject;
                        if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(filterObject))
                        {
                            result.CheckResult = ResManager.LoadKDString("过滤窗口业务对象未设置，将导致列表过滤功能无法正常使用。", "00215132030032533", SubSystemType.BOS, new object[0]);
                        }
                        else if (!FormDBUtils.ExistsObjectType(base.CheckContext.Context, filterObject))
                        {
                            result.CheckResultType = BosCheckInfo.BosCheckResultType.Error;
                            result.CheckResult = string.Format(ResManager.LoadKDString("过滤窗口业务对象【{0}】在当前数据中心不存在，将导致列表过滤功能无法正常使用，请核查后修复。", "00215132030032534", SubSystemType.BOS, new object[0]), filterObject);
                        }
                        this.AddCheckResult(result);
                        result = new BosCheckResult
                        {
                            CheckObject = fmid,
                            CheckSubItemName = ResManager.LoadKDString("检查序事簿业务对象是否存在", "00215132030032432", SubSystemType.BOS, new object[0])
                        };
                        string listObject = formMetadata.BusinessInfo.GetForm().ListObject;
                        if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(listObject))
                        {
                            result.CheckResultType = BosCheckInfo.BosCheckResultType.Warning;
                            result.CheckResult = ResManager.LoadKDString("序事簿业务对象未设置，将导致列表功能无法正常使用。", "00215132030032535", SubSystemType.BOS, new object[0]);
                        }
                        else if (!FormDBUtils.ExistsObjectType(base.CheckContext.Context, listObject))
                        {
                            result.CheckResultType = BosCheckInfo.BosCheckResultType.Error;
                            result.CheckResult = string.Format(ResManager.LoadKDString("序事簿业务对象【{0}】在当前数据中心不存在，将导致列表功能无法正常使用，请核查后修复。", "00215132030032536", SubSystemType.BOS, new object[0]), listObject);
                        }
                        this.AddCheckResult(result);
                        // BillTypePara is checked only for model type 100 and, like the parameter
                        // object, adds a result only when a non-blank id is missing from the data
                        // center.
                        if (formMetadata.ModelTypeId.Equals(100))
                        {
                            string billTypePara = formMetadata.BusinessInfo.GetForm().BillTypePara;
                            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(billTypePara) && !FormDBUtils.ExistsObjectType(base.CheckContext.Context, billTypePara))
                            {
                                result = new BosCheckResult
                                {
                                    CheckObject = fmid,
                                    CheckSubItemName = ResManager.LoadKDString("检查单据类型参数对象是否存在", "00215132030032434", SubSystemType.BOS, new object[0])
                                };
                                result.CheckResultType = BosCheckInfo.BosCheckResultType.Error;
                                result.CheckResult = string.Format(ResManager.LoadKDString("单据类型参数对象【{0}】在当前数据中心不存在，将导致单据类型相关功能使用受限，请核查后修复。", "00215132030032537", SubSystemType.BOS, new object[0]), billTypePara);
                                this.AddCheckResult(result);
                            }
                        }
                        // Model type 400 always gets a number-field result and a name-field
                        // result, each added even when the field resolves.
                        if (formMetadata.ModelTypeId.Equals(400))
                        {
                            result = new BosCheckResult
                            {
                                CheckObject = fmid,
                                CheckSubItemName = ResManager.LoadKDString("检查代码字段是否存在", "00215132030033367", SubSystemType.BOS, new object[0])
                            };
                            string numberFieldKey = formMetadata.BusinessInfo.GetForm().NumberFieldKey;
                            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(numberFieldKey))
                            {
                                result.CheckResultType = BosCheckInfo.BosCheckResultType.Warning;
                                result.CheckResult = ResManager.LoadKDString("基础资料代码字段未设置，可能造成引用该基础资料的单据使用异常，请核查后修复。", "00215132030033368", SubSystemType.BOS, new object[0]);
                            }
                            else if (formMetadata.BusinessInfo.GetField(numberFieldKey) == null)
                            {
                                result.CheckResultType = BosCheckInfo.BosCheckResultType.Error;
                                result.CheckResult = string.Format(ResManager.LoadKDString("基础资料代码字段【{0}】在当前业务对象中不存在，可能造成引用该基础资料的单据使用异常，请核查后修复。", "00215132030033369", SubSystemType.BOS, new object[0]), numberFieldKey);
                            }
                            this.AddCheckResult(result);
                            result = new BosCheckResult
                            {
                                CheckObject = fmid,
                                CheckSubItemName = ResManager.LoadKDString("检查名称字段是否存在", "00215132030033370", SubSystemType.BOS, new object[0])
                            };
                            string nameFieldKey = formMetadata.BusinessInfo.GetForm().NameFieldKey;
                            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(nameFieldKey))
                            {
                                result.CheckResultType = BosCheckInfo.BosCheckResultType.Warning;
                                result.CheckResult = ResManager.LoadKDString("基础资料名称字段未设置，可能造成引用该基础资料的单据使用异常，请核查后修复。", "00215132030033371", SubSystemType.BOS, new object[0]);
                            }
                            else if (formMetadata.BusinessInfo.GetField(nameFieldKey) == null)
                            {
                                result.CheckResultType = BosCheckInfo.BosCheckResultType.Error;
                                result.CheckResult = string.Format(ResManager.LoadKDString("基础资料名称字段【{0}】在当前业务对象中不存在，可能造成引用该基础资料的单据使用异常，请核查后修复。", "00215132030033372", SubSystemType.BOS, new object[0]), nameFieldKey);
                            }
                            this.AddCheckResult(result);
                        }
                    }
                    catch (Exception ex)
                    {
                        // AddLog receives the exception itself; no BosCheckResult is created for
                        // the failure.
                        this.AddLog(ex);
                    }
                }
            }
        }
    }
}
