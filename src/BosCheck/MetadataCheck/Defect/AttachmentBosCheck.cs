/*
 * Scans each checked bill and basic-data form for two attachment configuration defects and records
 * one check result per defect found. Check walks the checked metadata after the base check runs,
 * stops as soon as cancellation is requested, and for each qualifying form runs the menu-control
 * check and then the operation-binding check. Both checks read the form from the business info and
 * build a result object up front. They add it through AddCheckResult only when a problem is
 * detected, so a passing form produces no result at all.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Kingdee.BOS.Core.BosCheck;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.BarElement;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core.BosCheck.MetadataCheck.Defect
{
    public class AttachmentBosCheck : AbstractMetadataBosCheck
    {
        public AttachmentBosCheck()
        {
            this.CheckItem = new BosCheckInfo
            {
                Name = "附件元数据检测",
                Desc = "检查附件相关配置是否存在设计缺陷"
            };
        }

        public override void Check()
        {
            base.Check();
            foreach (FormMetadata metadata in base.CheckedObjects)
            {
                if (base.IsCancellationRequested())
                {
                    // Returning here abandons the remaining forms; results already added for
                    // earlier forms stay recorded.
                    return;
                }
                // Forms of any other model type are skipped without any result.
                if (metadata.ModelTypeId == ModelType.ModelType_Bill || metadata.ModelTypeId == ModelType.ModelType_BasicData)
                {
                    // Both checks share one try block, so an exception in the menu-control check
                    // also skips the operation-binding check for this form; the exception is
                    // logged and the loop moves on to the next form.
                    try
                    {
                        this.CheckMenuControlInfo(metadata);
                        this.CheckAttachmentOperation(metadata);
                    }
                    catch (Exception exp)
                    {
                        base.AddLog(exp);
                    }
                }
            }
        }

        /// <summary>
        /// Validates the field named as the attachment menu control field. A missing field is
        /// reported as an error, and a field on any entity other than the header or a sub-header is
        /// reported as a lower-severity problem. A header or sub-header field passes silently.
        /// </summary>
        private void CheckMenuControlInfo(FormMetadata metadata)
        {
            Form form = metadata.BusinessInfo.GetForm();
            AttachmentMenuControlInfo info = form.AttachmentMenuControlInfo;
            // No control configuration, or a blank control field key, leaves nothing to validate,
            // so nothing is reported.
            if ((info == null) || info.ControlField.IsNullOrEmptyOrWhiteSpace())
            {
                return;
            }
            BosCheckResult checkResult = new BosCheckResult
            {
                CheckObject = form.Id,
                CheckSubItemName = ResManager.LoadKDString("检查单据【附件菜单控制】状态列表字段配置是否有误", "00215132030036953", SubSystemType.BASE, new object[0])
            };
            // The lookup is by key across the business info, so the field's owning entity still
            // has to be tested separately below.
            Field field = metadata.BusinessInfo.GetField(info.ControlField);
            if (field == null)
            {
                checkResult.CheckResultType = BosCheckInfo.BosCheckResultType.Error;
                checkResult.CheckResult = string.Format(ResManager.LoadKDString("【附件菜单控制】标识为“{0}”的状态列表字段在当前单据中不存在，请检查配置是否有误。", "00215132030036954", SubSystemType.BASE, new object[0]), info.ControlField);
                base.AddCheckResult(checkResult);
            }
            else if (!(field.Entity is HeadEntity) && !(field.Entity is SubHeadEntity))
            {
                // Body-entity fields get the ProblemNeedCareful severity rather than Error, and
                // the message names the field through GetFieldDisplayName.
                checkResult.CheckResultType = BosCheckInfo.BosCheckResultType.ProblemNeedCareful;
                checkResult.CheckResult = string.Format(ResManager.LoadKDString("【附件菜单控制】状态列表字段只允许配置单据头或子单据头上的状态字段，请检查配置是否有误，目前的配置是：{0}", "00215132030036958", SubSystemType.BASE, new object[0]), base.GetFieldDisplayName(field));
                base.AddCheckResult(checkResult);
            }
        }

        /// <summary>
        /// Reports entry-entity menu items that are bound to the form-level attachment management
        /// operation, collecting every offending item of the form into a single result.
        /// </summary>
        private void CheckAttachmentOperation(FormMetadata metadata)
        {
            Form form = metadata.BusinessInfo.GetForm();
            List<FormOperation> attachmentOperations = (from a in form.FormOperations
                                        where a.OperationId == FormOperation.Operation_AttachmentMgr
                                        select a).ToList<FormOperation>();
            // The menu scan runs only when the form defines at least one attachment management
            // operation; the collected list is used only for this count.
            if (attachmentOperations.Count > 0)
            {
                BosCheckResult checkResult = new BosCheckResult
                {
                    CheckObject = form.Id,
                    CheckSubItemName = ResManager.LoadKDString("检查【附件管理】操作绑定菜单是否有误", "00215132030036955", SubSystemType.BASE, new object[0])
                };
                StringBuilder builder = new StringBuilder();
                // Only entry entity appearances are scanned, so header menus are never considered
                // here.
                List<EntryEntityAppearance> entryAppearances = (from e in metadata.GetLayoutInfo().GetEntityAppearances().OfType<EntryEntityAppearance>()
                                                     select e).ToList<EntryEntityAppearance>();
                foreach (EntryEntityAppearance appearance in entryAppearances)
                {
                    if ((appearance.Menu != null) && (appearance.Menu.BarItems != null))
                    {
                        foreach (BarItem barItem in appearance.Menu.BarItems)
                        {
                            foreach (FormBusinessService service in barItem.ClickActions)
                            {
                                // Only click actions with action id 0x17 are examined, and their
                                // first parameter is taken as the key of the operation they
                                // invoke.
                                if ((service != null) && (service.ActionId == 0x17L))
                                {
                                    string[] parameters = service.GetParameters();
                                    if ((parameters != null) && (parameters.Length > 0))
                                    {
                                        FormOperation operation = form.GetOperation(parameters[0]);
                                        // A bound operation is counted when its OperationId is the
                                        // attachment management id, whatever its key; a key that
                                        // resolves to no operation is skipped.
                                        if ((operation != null) && (operation.OperationId == FormOperation.Operation_AttachmentMgr))
                                        {
                                            // Each hit adds a line break and then
                                            // Caption[Key]：Caption[Key]. For example, appearance
                                            // "Detail" keyed FEntity with item "Attach" keyed
                                            // tbAttach appends "Detail[FEntity]：Attach[tbAttach]".
                                            builder.AppendFormat("{0}{1}[{2}]：{3}[{4}]", new object[] { "\r\n", appearance.Caption, appearance.Key, barItem.Caption, barItem.Key });
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // A non-empty builder means at least one bad binding, and the whole list is
                // reported once, with the builder text substituted into the message.
                if (builder.Length > 0)
                {
                    checkResult.CheckResultType = BosCheckInfo.BosCheckResultType.ProblemNeedCareful;
                    checkResult.CheckResult = string.Format(ResManager.LoadKDString("操作绑定有误，【附件管理】操作不允许绑定在单据体菜单上，请选择【单据体附件管理】操作，以下是绑定有误的菜单项：{0}", "00215132030036956", SubSystemType.BASE, new object[0]), builder);
                    base.AddCheckResult(checkResult);
                }
            }
        }
    }
}
