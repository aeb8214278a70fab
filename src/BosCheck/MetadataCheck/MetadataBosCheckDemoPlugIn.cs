/*
 * Demonstrates a metadata check plug-in. Each call to Check adds exactly one repairable result for
 * the checked form, with a fixed sub-item code, whatever the metadata holds. Repair walks every
 * checked form and every result chosen for repair, and picks out results by that same code, so the
 * code string is what links a result from Check to its handling in Repair.
 */
using System.ComponentModel;
using Kingdee.BOS.Core.BosCheck;

namespace Kingdee.BOS.App.Core.BosCheck.MetadataCheck
{
    /// <summary>
    /// 元数据检测演示插件
    /// </summary>
    [Description("元数据检测演示插件")]
    public class MetadataBosCheckDemoPlugIn : AbstractMetadataBosCheckPlugIn
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public MetadataBosCheckDemoPlugIn()
        {
            this.CheckItem = new BosCheckInfo()
            {
                Name = "元数据检测插件",
                Desc = "执行元数据检测插件"
            };
        }

        /// <summary>
        /// 检测
        /// </summary>
        public override void Check()
        {
            base.Check();
            // 若发现问题点，调用AddCheckResult方法添加检测结果
            BosCheckResult bosCheckResult = new BosCheckResult(this)
            {
                CheckObject = this.CheckedObjectFormId,
                CheckSubItemCode = "5C553852-1968-4A11-8B00-033F764C09AF",
                CheckSubItemName = "元数据检测插件测试"
            };
            // The result type is Error even though the message text reports a pass.
            bosCheckResult.CheckResultType = BosCheckInfo.BosCheckResultType.Error;
            bosCheckResult.CheckResult = "测试通过";
            // SupportRepair makes the result selectable for Repair, which receives
            // RepairParameters unchanged.
            bosCheckResult.SupportRepair = true;
            bosCheckResult.RepairParameters = "业务插件自动修复参数包";
            base.AddCheckResult(bosCheckResult);
        }

        /// <summary>
        /// 自动修复
        /// </summary>
        public override void Repair()
        {
            base.Repair();
            foreach (Kingdee.BOS.Core.Metadata.FormMetadata _ in this.CheckedObjects)
            {
                foreach (BosCheckResult bosCheckResult in this.ToBeRepairedCheckResults)
                {
                    // Results from other check items are skipped by comparing against the code set
                    // in Check.
                    if ("5C553852-1968-4A11-8B00-033F764C09AF" == bosCheckResult.CheckSubItemCode)
                    {
                    }
                }
            }
        }
    }
}
