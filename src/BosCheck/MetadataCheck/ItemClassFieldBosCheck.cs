/*
 * Scans the ItemClassField entries of each bill or basic-data form and reports two kinds of
 * problem: fields whose ControlFieldKey is blank, and fields whose non-blank ControlFieldKey does
 * not resolve to a field in the same BusinessInfo. The constructor fills CheckItem. Check calls
 * base.Check first and then walks CheckedObjects, adding results through AddCheckResult. It logs
 * each form's exceptions through AddLog, so one faulty form does not stop the scan of the others.
 */
using Kingdee.BOS.Core.BosCheck;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Resource;
using System;
using System.Linq;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core.BosCheck.MetadataCheck
{
    /// <summary>
    /// 多类别基础资料字段检测
    /// </summary>
    public class ItemClassFieldBosCheck : AbstractMetadataBosCheck
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public ItemClassFieldBosCheck() : base()
        {
            // Name and Desc are fixed literals here, not loaded through ResManager like the
            // sub-item texts in Check.
            this.CheckItem = new BosCheckInfo() { Name = "多类别基础资料字段检测", Desc = "检查多类别基础资料字段是否存在设计缺陷" };
        }

        #region
        /// <summary>
        /// 检查
        /// </summary>
        public override void Check()
        {
            base.Check();
            foreach (FormMetadata eachMeta in this.CheckedObjects)
            {
                // Cancellation is polled once per form and ends the whole scan; results already
                // added for earlier forms remain.
                if (this.IsCancellationRequested())
                {
                    return;
                }
                // Only bill and basic-data models are inspected; every other model type is passed
                // over without any result.
                if (eachMeta.ModelTypeId != ModelType.ModelType_Bill && eachMeta.ModelTypeId != ModelType.ModelType_BasicData)
                {
                    continue;
                }
                try
                {
                    //元数据编码
                    string formNumber = eachMeta.BusinessInfo.GetForm().Id;
                    // OfType keeps only ItemClassField instances, including subclasses, from the
                    // list GetFieldList returns; a form with none yields no result at all.
                    ItemClassField[] itemClassFields = eachMeta.BusinessInfo.GetFieldList().OfType<ItemClassField>().ToArray();
                    if (ListUtils.IsEmpty(itemClassFields))
                    {
                        continue;
                    }
                    //检查属性是否为空
                    BosCheckResult checkResult = new BosCheckResult()
                    {
                        CheckObject = formNumber,
                        CheckSubItemName = ResManager.LoadKDString("检查【多类别基础资料列表】属性是否为空", "00215132030032216", SubSystemType.BOSMODELING, new object[]
{
}),
                    };
                    var emptyProp = itemClassFields.Where(o => ObjectUtils.IsNullOrEmptyOrWhiteSpace(o.ControlFieldKey)).ToArray();
                    if (!ListUtils.IsEmpty(emptyProp))
                    {
                        checkResult.CheckResultType = BosCheckInfo.BosCheckResultType.OptimizeAdvise;
                        checkResult.CheckResult = string.Format(ResManager.LoadKDString("以下字段的【多类别基础资料列表】属性为空，会导致运行时多类别基础资料字段无法显示数据，请核查后修复：\r\n{0}。", "00215132030032560", SubSystemType.BOSMODELING, new object[]
{
}), this.GetFieldDisplayName(emptyProp));
                    }
                    // This result is added whether or not blank keys were found; when none are,
                    // its type and text keep the values a new BosCheckResult starts with.
                    this.AddCheckResult(checkResult);
                    //检查引用的列表字段是否存在
                    var refListFields = itemClassFields.Where(o => !ObjectUtils.IsNullOrEmptyOrWhiteSpace(o.ControlFieldKey)).ToArray();
                    foreach (ItemClassField each in refListFields)
                    {
                        // Blank keys were filtered out above, so each field is reported by at most
                        // one of the two checks. Example: fields A with a blank key, B whose key
                        // resolves and C whose key does not give one entry listing A and one extra
                        // result naming C.
                        if (eachMeta.BusinessInfo.GetField(each.ControlFieldKey) == null)
                        {
                            checkResult = new BosCheckResult()
                            {
                                CheckObject = formNumber,
                                CheckSubItemName = ResManager.LoadKDString("检查多类别基础资料列表字段是否存在", "00215132030032218", SubSystemType.BOSMODELING, new object[]
{
}),
                            };
                            checkResult.CheckResultType = BosCheckInfo.BosCheckResultType.OptimizeAdvise;
                            checkResult.CheckResult = string.Format(ResManager.LoadKDString("{0}的多类别基础资料列表字段【{1}】在当前业务对象中不存在，会导致运行时多类别基础资料字段无法显示数据，请核查后修复。", "00215132030032561", SubSystemType.BOSMODELING, new object[]
{
}), this.GetFieldDisplayName(each), each.ControlFieldKey);
                            this.AddCheckResult(checkResult);
                        }
                    }
                }
                catch (Exception ex)
                {
                    this.AddLog(ex);
                }
            }
        }
        #endregion
    }
}
