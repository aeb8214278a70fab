/*
 * Checks the tab pages in each form's first layout for a missing or unsuitable parent container.
 * One loop sorts the TabPageAppearance controls into two lists: pages with a blank Container, and
 * pages whose Container does not give a TabControlAppearance. Each list becomes one Warning
 * result, and both results are added even when their list is empty. Forms without layouts or tab
 * pages are skipped, and an exception on one form is logged before moving on to the next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core.BosCheck;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ControlElement;
using Kingdee.BOS.Util;
using Kingdee.BOS.Resource;

namespace Kingdee.BOS.App.Core.BosCheck.MetadataCheck
{
    /// <summary>
    /// 【BOS设计器】-【检测】-【页签通用控件检测】：
    /// 检查页签通用控件是否存在设计缺陷
    /// </summary>
    public class TabPageAppearanceBosCheck : AbstractMetadataBosCheck
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public TabPageAppearanceBosCheck()
        {
            base.CheckItem = new BosCheckInfo()
            {
                Name = "页签通用控件检测", Desc = "检查页签通用控件是否存在设计缺陷"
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

                // No model type filter is applied here; only forms without any layout are skipped.
                if (item.LayoutInfos == null || item.LayoutInfos.Count == 0)
                    continue;

                try
                {
                    //---------[业务对象]------------
                    string formId = item.BusinessInfo.GetForm().Id;
                    //---------[提取需要检测的对象及其父容器]------------
                    var layout = item.LayoutInfos[0];
                    // Only the first entry of LayoutInfos is read, so tab pages in any other
                    // layout are not checked.
                    var controls = layout.Appearances.OfType<TabPageAppearance>().ToArray();
                    if (ListUtils.IsEmpty<TabPageAppearance>(controls))
                        continue;
                    //////
                    // 第1个检出项：检查页签的【父容器】是否为空
                    //////
                    //---------[检出项说明：检查页签的【父容器】是否为空]------------
                    var emptyOrWhiteSpaceControls = new List<TabPageAppearance>();
                    var notTabControlTabs = new List<TabPageAppearance>();
                    foreach (var control in controls)
                    {
                        // A blank Container goes into the first list and skips the lookup.
                        if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(control.Container))
                        {
                            emptyOrWhiteSpaceControls.Add(control);
                            continue;
                        }

                        // A null container also fails the is test, so a key that resolves to
                        // nothing lands in the same list as pages placed in a panel or other
                        // non-tab container.
                        var container = layout.GetAppearance(control.Container);
                        if (!(container is TabControlAppearance))
                        {
                            notTabControlTabs.Add(control);
                            continue;
                        }
                    }
                    //---------[记录检测结果]------------
                    var tmpResult = new BosCheckResult()
                    {
                        CheckObject = formId,
                        CheckSubItemName = ResManager.LoadKDString("检查页签的【父容器】是否为空", "00215132030032605", Resource.SubSystemType.FORMDESIGN)
                    };
                    // Type and message are set only when such pages exist; the result is added
                    // either way.
                    if (emptyOrWhiteSpaceControls.Count > 0)
                    {
                        tmpResult.CheckResultType = BosCheckInfo.BosCheckResultType.Warning;
                        tmpResult.CheckResult = string.Format(ResManager.LoadKDString("以下页签的【父容器】为空，会导致设计时和运行时都无法显示该页签，请检查后修复：\r\n{0}。", "00215132030032600", Resource.SubSystemType.FORMDESIGN), GetAppearanceDisplayName(emptyOrWhiteSpaceControls));
                    }
                    base.AddCheckResult(tmpResult);

                    //////
                    // 第2个检出项：检查页签的【父容器】是否为非页签控件
                    //////
                    //---------[检出项说明：检查页签的【父容器】是否为非页签控件]------------
                    tmpResult = new BosCheckResult()
                    {
                        CheckObject = formId,
                        CheckSubItemName = ResManager.LoadKDString("检查页签的【父容器】是否为非页签控件", "00215132030032446", Resource.SubSystemType.FORMDESIGN)
                    };
                    // The variable now holds a new object, so the first result, already added, is
                    // not changed by what follows.
                    if (notTabControlTabs.Count > 0)
                    {
                        tmpResult.CheckResultType = BosCheckInfo.BosCheckResultType.Warning;
                        tmpResult.CheckResult = string.Format(ResManager.LoadKDString("以下页签的【父容器】为非页签控件，会导致运行时发生异常，请检查后修复：\r\n{0}。", "00215132030032601", Resource.SubSystemType.FORMDESIGN), GetAppearanceDisplayName(notTabControlTabs));
                    }
                    base.AddCheckResult(tmpResult);
                }
                catch (Exception ex)
                {
                    base.AddLog(ex);
                }
            }
        }
    }
}
