/*
 * Inspects the ItemClassTypeField entries of each bill or basic-data form and adds two sub-results
 * per form. The first covers fields with a blank ViewName and is graded ApplicationBug. The second
 * covers fields whose RefBaseDataList is empty or whose ItemClassList is blank, and is graded
 * OptimizeAdvise. Check walks CheckedObjects after base.Check and stops entirely on cancellation.
 * It catches any exception per form, so the exception is logged and the next form is still
 * checked.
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
    /// 多类别基础资料列表字段检测
    /// </summary>
    public class ItemClassTypeFieldBosCheck : AbstractMetadataBosCheck
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public ItemClassTypeFieldBosCheck() : base()
        {
            this.CheckItem = new BosCheckInfo() { Name = "多类别基础资料列表字段检测", Desc = "检查多类别基础资料列表字段是否存在设计缺陷" };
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
                if (this.IsCancellationRequested())
                {
                    return;
                }
                if (eachMeta.ModelTypeId != ModelType.ModelType_Bill && eachMeta.ModelTypeId != ModelType.ModelType_BasicData)
                {
                    continue;
                }
                try
                {
                    //元数据编码
                    string formNumber = eachMeta.BusinessInfo.GetForm().Id;
                    // Forms without any ItemClassTypeField are skipped, so they produce neither of
                    // the two sub-results.
                    ItemClassTypeField[] itemClassTypeFields = eachMeta.BusinessInfo.GetFieldList().OfType<ItemClassTypeField>().ToArray();
                    if (ListUtils.IsEmpty(itemClassTypeFields))
                    {
                        continue;
                    }
                    //检查视图名称
                    BosCheckResult checkResult = new BosCheckResult()
                    {
                        CheckObject = formNumber,
                        CheckSubItemName = ResManager.LoadKDString("检查【视图名称】属性是否为空", "00215132030032212", SubSystemType.BOSMODELING, new object[]
{
}),
                    };
                    var emptyProp = itemClassTypeFields.Where(o => ObjectUtils.IsNullOrEmptyOrWhiteSpace(o.ViewName)).ToArray();
                    if (!ListUtils.IsEmpty(emptyProp))
                    {
                        checkResult.CheckResultType = BosCheckInfo.BosCheckResultType.ApplicationBug;
                        checkResult.CheckResult = string.Format(ResManager.LoadKDString("以下字段的【视图名称】属性为空，会导致多类别基础资料列表字段无法创建视图数据源，进而影响与之关联的多类别基础资料字段的数据显示，请核查后修复：\r\n{0}。", "00215132030032562", SubSystemType.BOSMODELING, new object[]
{
}), this.GetFieldDisplayName(emptyProp));
                    }
                    // Added even when no blank ViewName was found, so each form with these fields
                    // always gets this sub-item; in that case its type and text keep their initial
                    // values.
                    this.AddCheckResult(checkResult);
                    //检查可选基础资料
                    checkResult = new BosCheckResult()
                    {
                        CheckObject = formNumber,
                        CheckSubItemName = ResManager.LoadKDString("检查【可选基础资料】属性是否为空", "00215132030032214", SubSystemType.BOSMODELING, new object[]
{
}),
                    };
                    // A field is flagged when either property is missing: an empty
                    // RefBaseDataList, or a blank ItemClassList even if RefBaseDataList has
                    // entries. One field can appear both here and in the ViewName list.
                    var emptyProp1 = itemClassTypeFields.Where(o => ListUtils.IsEmpty(o.RefBaseDataList) || ObjectUtils.IsNullOrEmptyOrWhiteSpace(o.ItemClassList)).ToArray();
                    if (!ListUtils.IsEmpty(emptyProp1))
                    {
                        checkResult.CheckResultType = BosCheckInfo.BosCheckResultType.OptimizeAdvise;
                        checkResult.CheckResult = string.Format(ResManager.LoadKDString("以下字段的【可选基础资料】属性为空，会导致多类别基础资料列表字段无法创建视图数据源，进而影响与之关联的多类别基础资料字段的数据显示，请核查后修复：\r\n{0}。", "00215132030032563", SubSystemType.BOSMODELING, new object[]
{
}), this.GetFieldDisplayName(emptyProp1));
                    }
                    this.AddCheckResult(checkResult);
                }
                catch (Exception ex)
                {
                    // Sub-results added before the exception stay recorded, and the remaining
                    // checks for this form are skipped.
                    this.AddLog(ex);
                }
            }
        }
        #endregion
    }
}
