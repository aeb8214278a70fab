/*
 * Validates the RelatedFlexGroupField fields of bill and basic data forms in three passes over the
 * same field array. The first pass finds fields with a blank RelatedBaseDataFlexGroupField. The
 * second finds fields whose non-blank RelatedBaseDataFlexGroupField has no matching field from
 * GetField. The third finds fields with a blank RelatedBDFlexItemLinkField. The first and third
 * passes each add one result per form, marked Error only when offending fields exist, while the
 * second adds a separate Error result for each unresolved reference. An exception on a form is
 * logged and the next form is checked.
 */
using System;
using System.Linq;
using Kingdee.BOS.Core.BosCheck;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Util;
using Kingdee.BOS.Resource;

namespace Kingdee.BOS.App.Core.BosCheck.MetadataCheck
{
    /// <summary>
    /// 【BOS设计器】-【检测】-【维度关联字段检测】：
    /// 检查维度关联字段是否存在设计缺陷
    /// </summary>
    public class RelatedFlexGroupFieldBosCheck : AbstractMetadataBosCheck
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public RelatedFlexGroupFieldBosCheck()
        {
            base.CheckItem = new BosCheckInfo()
            {
                Name = "维度关联字段检测", Desc = "检查维度关联字段是否存在设计缺陷"
            };
        }

        /// <summary>
        /// 执行检测
        /// </summary>
        public override void Check()
        {
            base.Check();

            foreach (FormMetadata item in base.CheckedObjects)
            {
                // Cancellation is checked per form; results already added stay.
                if (base.IsCancellationRequested())
                    return;

                // Only the bill and basic data model types are inspected here.
                if (item.ModelTypeId != ModelType.ModelType_Bill && item.ModelTypeId != ModelType.ModelType_BasicData)
                    continue;

                // The try covers one form, so a failure is logged and the remaining forms are
                // still checked.
                try
                {
                    //---------[业务对象]------------
                    string formId = item.BusinessInfo.GetForm().Id;
                    //---------[提取需要检测的字段集合]------------
                    RelatedFlexGroupField[] fields = item.BusinessInfo.GetFieldList().OfType<RelatedFlexGroupField>().ToArray();
                    // A form without any RelatedFlexGroupField adds no results at all.
                    if (ListUtils.IsEmpty<RelatedFlexGroupField>(fields))
                        continue;
                    //////
                    // 第1个检出项：检查【维度关联字段】属性是否为空
                    //////
                    //---------[检出项说明：检查【维度关联字段】属性是否为空]------------
                    var tmpResult1 = new BosCheckResult()
                    {
                        CheckObject = formId,
                        CheckSubItemName = ResManager.LoadKDString("检查【维度关联字段】属性是否为空", "00215132030032376", Resource.SubSystemType.FORMDESIGN)
                    };
                    //---------[执行检测]------------
                    var tmpFields1 = fields.Where(o => ObjectUtils.IsNullOrEmptyOrWhiteSpace(o.RelatedBaseDataFlexGroupField)).ToArray();
                    //---------[记录检测结果]------------
                    if (!ListUtils.IsEmpty<RelatedFlexGroupField>(tmpFields1))
                    {
                        // Type and message are set only on failure; the result below is added
                        // either way, so a passing form still reports this sub-item.
                        tmpResult1.CheckResultType = BosCheckInfo.BosCheckResultType.Error;
                        tmpResult1.CheckResult = string.Format(ResManager.LoadKDString("以下字段的【维度关联字段】属性为空，会导致弹性域相关功能无法正常使用，请核查后修复：\r\n{0}。", "00215132030032589", Resource.SubSystemType.FORMDESIGN), GetFieldDisplayName(tmpFields1));
                    }
                    base.AddCheckResult(tmpResult1);
                    //////
                    // 第2个检出项：检查【维度关联字段】属性指定的字段是否存在
                    //////
                    //---------[检出项说明：检查【维度关联字段】属性指定的字段是否存在]------------
                    tmpFields1 = fields.Where(o => !ObjectUtils.IsNullOrEmptyOrWhiteSpace(o.RelatedBaseDataFlexGroupField)).ToArray();
                    //---------[归类处理]------------
                    foreach (var tmpField in tmpFields1)
                    {
                        // The filter above is the exact complement of the first pass, so each
                        // field is either reported there or looked up here. A null from GetField
                        // counts as missing and produces its own result, naming the field and the
                        // unresolved key.
                        if (item.BusinessInfo.GetField(tmpField.RelatedBaseDataFlexGroupField) == null)
                        {
                            //---------[记录检测结果]------------
                            var tmpResult = new BosCheckResult()
                            {
                                CheckObject = formId,
                                CheckSubItemName = ResManager.LoadKDString("检查【维度关联字段】属性指定的字段是否存在", "00215132030032676", Resource.SubSystemType.FORMDESIGN)
                            };
                            tmpResult.CheckResultType = BosCheckInfo.BosCheckResultType.Error;
                            tmpResult.CheckResult = string.Format(ResManager.LoadKDString("{0}的【维度关联字段】属性指定的字段【{1}】在当前业务对象中不存在，会导致弹性域相关功能无法正常使用，请核查后修复。", "00215132030032677", Resource.SubSystemType.FORMDESIGN), GetFieldDisplayName(tmpField), tmpField.RelatedBaseDataFlexGroupField);
                            base.AddCheckResult(tmpResult);
                        }
                    }

                    //////
                    // 第3个检出项：检查【维度数据表单】属性是否为空
                    //////
                    //---------[检出项说明：检查【维度数据表单】属性是否为空]------------
                    var tmpResult2 = new BosCheckResult()
                    {
                        CheckObject = formId,
                        CheckSubItemName = ResManager.LoadKDString("检查【维度数据表单】属性是否为空", "00215132030032378", Resource.SubSystemType.FORMDESIGN)
                    };
                    //---------[执行检测]------------
                    var tmpFields2 = fields.Where(o => ObjectUtils.IsNullOrEmptyOrWhiteSpace(o.RelatedBDFlexItemLinkField)).ToArray();
                    //---------[记录检测结果]------------
                    if (!ListUtils.IsEmpty<RelatedFlexGroupField>(tmpFields2))
                    {
                        // This pass tests a different property, so one field can be reported both
                        // here and in the first pass.
                        tmpResult2.CheckResultType = BosCheckInfo.BosCheckResultType.Error;
                        tmpResult2.CheckResult = string.Format(ResManager.LoadKDString("以下字段的【维度数据表单】属性为空，会导致弹性域相关功能无法正常使用，请核查后修复：\r\n{0}。", "00215132030032590", Resource.SubSystemType.FORMDESIGN), GetFieldDisplayName(tmpFields2));
                    }
                    // Added whether or not fields were found, like the first sub-item.
                    base.AddCheckResult(tmpResult2);
                }
                catch (Exception ex)
                {
                    base.AddLog(ex);
                }
            }
        }

    }
}
