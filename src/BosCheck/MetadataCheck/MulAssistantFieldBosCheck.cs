/*
 * Checks each bill or basic-data form's MulAssistantField entries on three points. A blank
 * TableName is graded ApplicationBug. A blank LookUpObjectID is graded OptimizeAdvise. A non-blank
 * ControlFieldKey that names no field in the same BusinessInfo is also graded OptimizeAdvise, with
 * one result per field. Check runs base.Check first and then visits CheckedObjects in order,
 * returning at once when cancellation is requested. It catches exceptions per form, so they are
 * logged through AddLog while later forms are still checked.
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
    /// 多选辅助资料字段检测
    /// </summary>
    public class MulAssistantFieldBosCheck : AbstractMetadataBosCheck
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public MulAssistantFieldBosCheck() : base()
        {
            this.CheckItem = new BosCheckInfo() { Name = "多选辅助资料字段检测", Desc = "检查多选辅助资料字段是否存在设计缺陷" };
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
                // Model types other than bill and basic data are skipped without producing any
                // result.
                if (eachMeta.ModelTypeId != ModelType.ModelType_Bill && eachMeta.ModelTypeId != ModelType.ModelType_BasicData)
                {
                    continue;
                }
                try
                {
                    //元数据编码
                    string formNumber = eachMeta.BusinessInfo.GetForm().Id;
                    // When the form has no MulAssistantField, none of the three checks runs and
                    // nothing is added for it.
                    MulAssistantField[] mulAssistantFields = eachMeta.BusinessInfo.GetFieldList().OfType<MulAssistantField>().ToArray();
                    if (ListUtils.IsEmpty(mulAssistantFields))
                    {
                        continue;
                    }
                    //检查表名是否为空
                    BosCheckResult checkResult = new BosCheckResult()
                    {
                        CheckObject = formNumber,
                        CheckSubItemName = ResManager.LoadKDString("检查【表名】属性是否为空", "00215132030032206", SubSystemType.BOSMODELING, new object[]
{
}),
                    };
                    // Every blank-TableName field is collected into one result, so a form with
                    // several such fields still yields a single entry listing them all through
                    // GetFieldDisplayName.
                    var emptyProp = mulAssistantFields.Where(o => ObjectUtils.IsNullOrEmptyOrWhiteSpace(o.TableName)).ToArray();
                    if (!ListUtils.IsEmpty(emptyProp))
                    {
                        checkResult.CheckResultType = BosCheckInfo.BosCheckResultType.ApplicationBug;
                        checkResult.CheckResult = string.Format(ResManager.LoadKDString("以下字段的【表名】属性为空，会导致数据无法保存到数据库，请核查后修复：\r\n{0}。", "00215132030032513", SubSystemType.BOSMODELING, new object[]
{
}), this.GetFieldDisplayName(emptyProp));
                    }
                    // For each form that has these fields, both property checks add their result
                    // whether or not any field failed; a passing result keeps the type and text a
                    // new BosCheckResult starts with.
                    this.AddCheckResult(checkResult);
                    //检查辅助资料类型
                    checkResult = new BosCheckResult()
                    {
                        CheckObject = formNumber,
                        CheckSubItemName = ResManager.LoadKDString("检查【辅助资料类型】属性是否为空", "00215132030032208", SubSystemType.BOSMODELING, new object[]
{
}),
                    };
                    // LookUpObjectID is tested independently of TableName, so one field can be
                    // listed in both results.
                    var emptyProp1 = mulAssistantFields.Where(o => ObjectUtils.IsNullOrEmptyOrWhiteSpace(o.LookUpObjectID)).ToArray();
                    if (!ListUtils.IsEmpty(emptyProp1))
                    {
                        checkResult.CheckResultType = BosCheckInfo.BosCheckResultType.OptimizeAdvise;
                        checkResult.CheckResult = string.Format(ResManager.LoadKDString("以下字段的【辅助资料类型】属性为空，会导致运行时无数据可用，请核查后修复：\r\n{0}。", "00215132030032514", SubSystemType.BOSMODELING, new object[]
{
}), this.GetFieldDisplayName(emptyProp1));
                    }
                    this.AddCheckResult(checkResult);
                    //检查引用的上级辅助资料字段是否存在
                    var parentFields = mulAssistantFields.Where(o => !ObjectUtils.IsNullOrEmptyOrWhiteSpace(o.ControlFieldKey)).ToArray();
                    foreach (MulAssistantField each in parentFields)
                    {
                        // Each lookup that returns null produces its own result naming the field
                        // and the missing key; for example, three fields with unresolved keys add
                        // three separate results.
                        if (eachMeta.BusinessInfo.GetField(each.ControlFieldKey) == null)
                        {
                            checkResult = new BosCheckResult()
                            {
                                CheckObject = formNumber,
                                CheckSubItemName = ResManager.LoadKDString("检查【上级辅助资料】属性指定的字段是否存在", "00215132030032516", SubSystemType.BOSMODELING, new object[]
{
}),
                            };
                            checkResult.CheckResultType = BosCheckInfo.BosCheckResultType.OptimizeAdvise;
                            checkResult.CheckResult = string.Format(ResManager.LoadKDString("{0}的上级辅助资料字段【{1}】在当前业务对象中不存在，会导致运行时辅助资料数据范围控制失效，请核查后修复。", "00215132030032551", SubSystemType.BOSMODELING, new object[]
{
}), this.GetFieldDisplayName(each), each.ControlFieldKey);
                            this.AddCheckResult(checkResult);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Results added before the failure are kept; the remaining checks for this
                    // form are skipped and the loop moves on to the next form.
                    this.AddLog(ex);
                }
            }
        }
        #endregion
    }
}
