/*
 * Warns when an entity of element type 35 on a bill or basic-data form has at least 40 fields that
 * are visible in the bill layout. For each form, Check collects those entities and looks up each
 * field's appearance in the form's layout info. It counts visible fields and stops at the
 * threshold. All offending entities on a form are gathered into one low-priority warning, and one
 * result per form is added even when none are found.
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
using Kingdee.BOS.Core.Metadata.ControlElement;

namespace Kingdee.BOS.App.Core.BosCheck.MetadataCheck
{
    /// <summary>
    /// 单据体可见列数量超额检测
    /// </summary>
    public class EntityVisibleFieldCountLimitBosCheck : AbstractMetadataBosCheck
    {
        /// <summary>
        /// 构造函数，必须定义CheckItem属性。
        /// </summary>
        public EntityVisibleFieldCountLimitBosCheck()
        {
            // Priority is set to Low here, so this check is marked as less urgent than checks that
            // leave it unset.
            base.CheckItem = new BosCheckInfo
            {
                Name = "单据体可见列数量超额检测",
                Desc = "检查单据体可见列数量是否超过40列",
                Priority = BosCheckInfo.BosCheckPriority.Low
            };
        }

        /// <summary>
        /// 在Check方法中，利用AddCheckResult方法添加检查结果，
        /// 出现异常时利用AddLog方法来记录错误日志。
        /// </summary>
        public override void Check()
        {
            // Runs the base class's shared setup before any form is scanned.
            base.Check();
            // 待检查的单据类型
            foreach (FormMetadata item in CheckedObjects)
            {
                // Cancellation is tested once per form, before that form is scanned.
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
                        var formId = item.BusinessInfo.GetForm().Id;
                        // 获取单据体
                        var entitys = item.BusinessInfo.Entrys.Where(p => p.ElementType == 35).ToList();
                        if (entitys.IsEmpty())
                        {
                            // A form with no entity of element type 35 gets no result at all, not
                            // even an empty one.
                            continue;
                        }

                        // 获取布局信息
                        var layoutInfo = item.GetLayoutInfo();
                        var messyEntitys = new List<Entity>();
                        var result = new BosCheckResult
                        {
                            CheckObject = formId,
                            CheckSubItemName = ResManager.LoadKDString("检查单据体可见列数量是否超额", "00215132030032240", SubSystemType.BOS)
                        };
                        foreach (var entity in entitys)
                        {
                            // 循环字段，检查可见的字段数是否达到阈值
                            var count = 0;
                            foreach (var field in entity.Fields)
                            {
                                // A field with no appearance in the layout is treated as not
                                // visible.
                                var appearance = layoutInfo.GetFieldAppearance(((AbstractElement)field).Key);
                                // 字段可见情况
                                if (appearance != null && appearance.IsBillVisible())
                                {
                                    // Only fields visible in the bill layout add to the count.
                                    count++;
                                }
                                // 字段数量达到阈值
                                if (count >= 40)
                                {
                                    // The test uses greater-or-equal, so an entity with exactly 40
                                    // visible fields is already listed.
                                    messyEntitys.Add(entity);
                                    // Stopping at the threshold adds each entity once and skips
                                    // its remaining fields.
                                    break;
                                }
                            }
                        }
                        if (messyEntitys.Count > 0)
                        {
                            // The offending entities are reported as a warning rather than an
                            // error.
                            result.CheckResultType = BosCheckInfo.BosCheckResultType.Wran;
                            result.CheckResult = string.Format(ResManager.LoadKDString("以下单据体的可见列的数量超过了40个，当数据行也较多时，会严重影响运行时的界面响应速度，建议减少到40个以下：\r\n{0}。", "00215132030032559", SubSystemType.BOS), GetEntityDisplayName(messyEntitys));
                        }
                        // The result is added for every form that has such entities, whether or
                        // not any passed the threshold.
                        AddCheckResult(result);
                    }
                    catch (Exception ex)
                    {
                        // Logs the exception and moves on to the next form.
                        AddLog(ex);
                    }
                }
            }
        }
    }
}
