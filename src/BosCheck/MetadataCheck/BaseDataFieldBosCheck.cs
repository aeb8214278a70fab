/*
 * Checks base-data fields on bill and basic-data forms for design faults and adds the findings
 * through the inherited AddCheckResult. Check calls the base Check, then visits each checked form
 * in order and stops before the next one once cancellation is requested. It first checks every
 * base-data field, including subclasses, for referenced property keys that no longer exist. It
 * then runs further checks only on fields whose class is exactly BaseDataField: blank lookup type,
 * blank search field, blank display field name and, for bills outside the standard edition, a
 * missing use-organization field. An exception on one form is logged, and checking moves on to the
 * next form.
 */
using Kingdee.BOS.Core.BosCheck;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Kingdee.BOS.App.Core.BosCheck.MetadataCheck
{
    public class BaseDataFieldBosCheck : AbstractMetadataBosCheck
    {
        /// <summary>
        /// Sets the fixed name and description of this check item; the sub-item texts below are
        /// loaded as localized resources.
        /// </summary>
        public BaseDataFieldBosCheck()
        {
            this.CheckItem = new BosCheckInfo
            {
                Name = "基础资料字段检测",
                Desc = "检查基础资料字段是否存在设计缺陷"
            };
        }

        public override void Check()
        {
            base.Check();
            foreach (FormMetadata formMetadata in base.CheckedObjects)
            {
                if (!base.IsCancellationRequested())
                {
                    if (formMetadata.ModelTypeId == ModelType.ModelType_Bill || formMetadata.ModelTypeId == ModelType.ModelType_BasicData)
                    {
                        try
                        {
                            string id = formMetadata.BusinessInfo.GetForm().Id;

                            //检查【引用属性】是都已经不存在
                            List<BaseDataField> baseDataFields = formMetadata.BusinessInfo.GetFieldList().OfType<BaseDataField>().ToList<BaseDataField>();
                            // OfType includes subclasses of BaseDataField. A form with none of
                            // them is skipped with no results, because continue inside the try
                            // moves straight to the next form.
                            if (ListUtils.IsEmpty<BaseDataField>(baseDataFields))
                            {
                                continue;
                            }
                            BosCheckResult bosCheckResult = new BosCheckResult
                            {
                                CheckObject = id,
                                CheckSubItemName = ResManager.LoadKDString("检查【引用属性】是否已经不存在", "00215132030036135", SubSystemType.WEB, new object[0])
                            };
                            // Collects one line per field with stale keys. For example, a field
                            // whose RefPropertyKeys hold FNumber and FName while RefProperties
                            // contains only FNumber adds the line "【display name】：FName ".
                            StringBuilder staleKeyLines = new StringBuilder();
                            foreach (BaseDataField baseField in baseDataFields)
                            {
                                // A field without a RefPropertyKeys list has nothing to compare
                                // and adds no line.
                                if (baseField.RefPropertyKeys != null)
                                {
                                    // A key is stale when RefProperties lacks it; a null
                                    // RefProperties makes every listed key stale.
                                    List<RefPropertyElement> staleKeys = (from a in baseField.RefPropertyKeys
                                                                      where baseField.RefProperties == null || !baseField.RefProperties.ExistsKey(a.Key)
                                                                      select a).ToList<RefPropertyElement>();
                                    if (staleKeys.Count > 0)
                                    {
                                        staleKeyLines.AppendLine(string.Format("【{0}】：{1} ", base.GetFieldDisplayName(baseField), string.Join(",", staleKeys.Select((RefPropertyElement a) => a.Key))));
                                    }
                                }
                            }
                            // All stale fields are reported together in a single WARNING result,
                            // one line per field.
                            if (staleKeyLines.Length > 0)
                            {
                                bosCheckResult.CheckResultType = BosCheckInfo.BosCheckResultType.WARNING;
                                bosCheckResult.CheckResult = string.Format(ResManager.LoadKDString("以下基础资料的【引用属性】部分属性已经不存在，请清理无效引用属性设置：\r\n{0}。", "00215132030036137", SubSystemType.WEB, new object[0]), staleKeyLines.ToString());
                            }
                            // This result is added even when nothing is stale, so every form with
                            // base-data fields gets it.
                            base.AddCheckResult(bosCheckResult);

                            //检查【基础资料类型】属性是否为空
                            BaseDataField[] exactBaseDataFields = (from o in formMetadata.BusinessInfo.GetFieldList()
                                                     where o.GetType().Name == typeof(BaseDataField).Name
                                                     select o).Cast<BaseDataField>().ToArray<BaseDataField>();
                            // From here on, only fields whose class is exactly BaseDataField are
                            // checked, matched by simple type name. If there are none, the rest of
                            // this form is skipped, but the stale-reference result has already
                            // been added.
                            if (ListUtils.IsEmpty<BaseDataField>(exactBaseDataFields))
                            {
                                continue;
                            }
                            bosCheckResult = new BosCheckResult
                            {
                                CheckObject = id,
                                CheckSubItemName = ResManager.LoadKDString("检查【基础资料类型】属性是否为空", "00215132030032210", SubSystemType.WEB, new object[0])
                            };
                            // Every field with a blank lookup type is gathered into one ERROR
                            // result for the form; the result is added even when the list is
                            // empty.
                            BaseDataField[] faultyFields = (from o in exactBaseDataFields
                                                      where ObjectUtils.IsNullOrEmptyOrWhiteSpace(o.LookUpObjectID)
                                                      select o).ToArray<BaseDataField>();
                            if (!ListUtils.IsEmpty<BaseDataField>(faultyFields))
                            {
                                bosCheckResult.CheckResultType = BosCheckInfo.BosCheckResultType.ERROR;
                                bosCheckResult.CheckResult = string.Format(ResManager.LoadKDString("以下字段的【基础资料类型】属性为空，会导致运行时基础资料字段无法显示数据，请核查后修复：\r\n{0}。", "00215132030032547", SubSystemType.WEB, new object[0]), base.GetFieldDisplayName(faultyFields));
                            }
                            base.AddCheckResult(bosCheckResult);

                            //检查【关联检索字段】属性是否为空
                            bosCheckResult = new BosCheckResult
                            {
                                CheckObject = id,
                                CheckSubItemName = ResManager.LoadKDString("检查【关联检索字段】属性是否为空", "00215132030032225", SubSystemType.WEB, new object[0])
                            };
                            // UserField instances are left out of the search-field check.
                            faultyFields = (from o in exactBaseDataFields
                                      where !(o is UserField)
                                      && ObjectUtils.IsNullOrEmptyOrWhiteSpace(o.SrcFindFieldName)
                                      select o).ToArray<BaseDataField>();
                            if (!ListUtils.IsEmpty<BaseDataField>(faultyFields))
                            {
                                bosCheckResult.CheckResultType = BosCheckInfo.BosCheckResultType.CORRECT;
                                bosCheckResult.CheckResult = string.Format(ResManager.LoadKDString("以下字段的【关联检索字段】属性为空,可能会造成运行时基础资料字段数据过滤异常，请核查后修复：\r\n{0}。", "00215132030032548", SubSystemType.WEB, new object[0]), base.GetFieldDisplayName(faultyFields));
                            }
                            base.AddCheckResult(bosCheckResult);

                            //检查【关联基础资料字段名】属性是否为空
                            bosCheckResult = new BosCheckResult
                            {
                                CheckObject = id,
                                CheckSubItemName = ResManager.LoadKDString("检查【关联基础资料字段名】属性是否为空", "00215132030032222", SubSystemType.WEB, new object[0])
                            };
                            // Blank display field names are checked the same way, with one
                            // combined result per form that is always added.
                            faultyFields = (from o in exactBaseDataFields
                                      where ObjectUtils.IsNullOrEmptyOrWhiteSpace(o.SrcDisplayFieldName)
                                      select o).ToArray<BaseDataField>();
                            if (!ListUtils.IsEmpty<BaseDataField>(faultyFields))
                            {
                                bosCheckResult.CheckResultType = BosCheckInfo.BosCheckResultType.CORRECT;
                                bosCheckResult.CheckResult = string.Format(ResManager.LoadKDString("以下字段的【关联基础资料字段名】属性为空，可能会造成运行时基础资料字段数据显示异常，请核查后修复：\r\n{0}。", "00215132030032549", SubSystemType.WEB, new object[0]), base.GetFieldDisplayName(faultyFields));
                            }
                            base.AddCheckResult(bosCheckResult);

                            // The use-organization check runs only for bills, and only when the
                            // context is not the standard edition; basic-data forms never reach
                            // it.
                            if (formMetadata.ModelTypeId == ModelType.ModelType_Bill && !base.CheckContext.Context.IsStandardEdition())
                            {
                                //检查【使用组织】属性指定的字段是否存在
                                faultyFields = (from o in exactBaseDataFields
                                          where !ObjectUtils.IsNullOrEmptyOrWhiteSpace(o.OrgFieldKey)
                                          select o).ToArray<BaseDataField>();
                                // Here faultyFields holds candidates, the fields with an
                                // OrgFieldKey set, rather than failures. Each candidate whose key
                                // resolves to no field on the form gets its own ERROR result.
                                foreach (BaseDataField baseDataField in faultyFields)
                                {
                                    if (formMetadata.BusinessInfo.GetField(baseDataField.OrgFieldKey) == null)
                                    {
                                        bosCheckResult = new BosCheckResult
                                        {
                                            CheckObject = id,
                                            CheckSubItemName = ResManager.LoadKDString("检查【使用组织】属性指定的字段是否存在", "00215132030032546", SubSystemType.WEB, new object[0])
                                        };
                                        bosCheckResult.CheckResultType = BosCheckInfo.BosCheckResultType.ERROR;
                                        bosCheckResult.CheckResult = string.Format(ResManager.LoadKDString("{0}的使用组织字段【{1}】在当前业务对象中不存在，将导致运行时基础资料数据按组织隔离控制失效，请核查后修复。", "00215132030032550", SubSystemType.WEB, new object[0]), base.GetFieldDisplayName(baseDataField), baseDataField.OrgFieldKey);
                                        base.AddCheckResult(bosCheckResult);
                                    }
                                }
                            }
                        }
                        catch (Exception exception)
                        {
                            // Logging instead of rethrowing lets the remaining forms be checked;
                            // results added for this form before the failure are kept.
                            base.AddLog(exception);
                        }
                    }
                }
                else
                {
                    // Cancellation ends the loop; forms not yet reached get no results.
                    break;
                }
            }
        }
    }
}
