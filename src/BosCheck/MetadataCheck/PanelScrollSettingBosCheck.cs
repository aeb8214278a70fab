/*
 * Checks the first layout of each form's metadata for two layout risks. First, for each docked
 * entry grid, it walks up through its containers and reports any container whose vertical or
 * horizontal scroll value is 1 or 2. Second, it groups docked controls by parent container and
 * dock value and reports each group with more than one member. CheckContainerPanel does the upward
 * walk by recursion and calls CreateCheckResult for each container it reports.
 * CreateCheckResultForRepeat turns the dock value into a label for the message. No database is
 * used, and forms of every model type are checked.
 */
using Kingdee.BOS.Core.BosCheck;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ControlElement;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Resource;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.App.Core.BosCheck.MetadataCheck
{
    /// <summary>
    /// 表体停靠时，所有父级容器不能设置滚动条为“显示”或者“自动”
    /// </summary>
    public class PanelScrollSettingBosCheck : AbstractMetadataBosCheck
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public PanelScrollSettingBosCheck()
        {
            this.CheckItem = new BosCheckInfo()
            {
                Name = "检查面板容器滚动条设置",
                Desc = "表体停靠时，所有父级容器不能设置滚动条为“显示”或者“自动”；容器内不允许同时存在多个充满（或相同停靠）的控件",
            };
        }
        /// <summary>
        /// 执行检测动作
        /// </summary>
        public override void Check()
        {
            // Cancellation is tested per form inside the loop rather than once after the base
            // work.
            base.Check();
            foreach (FormMetadata metadata in this.CheckedObjects)
            {
                if (base.IsCancellationRequested())
                {
                    return;
                }

                try
                {
                    // Only LayoutInfos[0] is examined; appearances in other layouts are never
                    // checked.
                    foreach (Kingdee.BOS.Core.Metadata.Appearance app in metadata.LayoutInfos[0].Appearances)
                    {
                        #region EntryEntity
                        if (app is EntryEntityAppearance)
                        {
                            var entryApp = app as EntryEntityAppearance;
                            // Dock 0 means the grid is not docked, so its containers are not
                            // inspected.
                            if (entryApp.Dock != 0)
                            {
                                // 检查父级的滚动条
                                CheckContainerPanel(metadata, entryApp, entryApp.Container);
                            }
                        }
                        #endregion
                    }
                    // 检查同一层级是否有相同停靠，“充满和任意一个停靠”也是存在冲突
                    var allDockCtrls = metadata.LayoutInfos[0].Appearances.OfType<ControlAppearance>()
                        .Where(a=>!string.IsNullOrWhiteSpace(a.Container) && a.Dock!=0);
                    // Only an identical container and dock pair forms a group. For example, two
                    // controls in P1 both with dock 5 make one group with Count 2, while dock 5
                    // and dock 1 in P1 make two groups of one and are not reported.
                    var repeatLst = allDockCtrls.GroupBy(app => new { a = app.Container, b = app.Dock })
                        .Select(g => new { Dock = g.Key.b, Container = g.Key.a, Count = g.Count(), RepeatApps = g.ToList() })
                        .Where(res => res.Count > 1);
                    foreach (var group in repeatLst)
                    {
                        // The container is looked up ignoring case; it is null if no control
                        // appearance has that key.
                        var appCtl = metadata.LayoutInfos[0].Appearances
                            .FirstOrDefault(a => a is ControlAppearance && a.Key.Equals(group.Container, StringComparison.OrdinalIgnoreCase))
                            as ControlAppearance;

                        CreateCheckResultForRepeat(metadata.BusinessInfo.GetForm().Id, group.Dock, appCtl, group.RepeatApps);
                    }
                }
                catch (System.Exception ex)
                {
                    // An exception is logged and checking continues with the next form.
                    this.AddLog(ex);
                }
            }
        }

        /// <summary>
        /// 检查父级容器的滚动条设置
        /// </summary>
        /// <param name="metaData"></param>
        /// <param name="entity"></param>
        /// <param name="containerKey"></param>
        void CheckContainerPanel(FormMetadata metaData, EntryEntityAppearance entity, string containerKey)
        {
            // The container is found among the first layout's control appearances by key, ignoring
            // case; an unknown key ends the walk without a result.
            var app = metaData.LayoutInfos[0].Appearances.FirstOrDefault(
                            t => t is ControlAppearance && t.Key.Equals(containerKey, StringComparison.OrdinalIgnoreCase)) as ControlAppearance;
            if (app == null)
            {
                return;
            }

            // The scroll values 1 and 2 are reported; any other value passes. The test runs before
            // the dock test, so the first container that is not docked is still reported.
            if (app.Vscroll == 1 || app.Vscroll == 2 || app.Hscroll == 1 || app.Hscroll == 2)
            {
                CreateCheckResult(metaData.BusinessInfo.GetForm().Id, app, entity);
            }

            // A container with no parent is the top of the chain, so the walk stops.
            if (string.IsNullOrWhiteSpace(app.Container))
            {
                return;
            }

            // 容器未设置停靠时，不再继续向上检查
            if (app.Dock == 0)
            {
                return;
            }

            // Example: a grid in P1 (docked, Vscroll 1), P1 in P2 (Dock 0, Hscroll 2), P2 in P3.
            // P1 and P2 are reported, and P3 is never visited.
            CheckContainerPanel(metaData, entity, app.Container);
        }

        /// <summary>
        /// 创建检测结果
        /// </summary>
        /// <param name="formId"></param>
        /// <param name="panelApp"></param>
        /// <param name="entryApp"></param>
        void CreateCheckResult(string formId, ControlAppearance panelApp, ControlAppearance entryApp)
        {
            // Creates one risk result per offending container, naming the docked grid and the
            // container in the message.
            BosCheckResult result = new BosCheckResult()
            {
                CheckObject = formId,
                CheckSubItemName = ResManager.LoadKDString("检测表体停靠时容器滚动条是否禁用", "00215132030032468", SubSystemType.FORM)
            };
            result.CheckResultType = BosCheckInfo.BosCheckResultType.Risk;
            result.CheckResult = string.Format(ResManager.LoadKDString("由于[{0}]设置了停靠，所以[{1}]滚动条（横向/纵向）只允许设置为禁用。请及时修改，以免引发性能问题！",
                                                                       "00215132030032469", SubSystemType.FORM),
                                                                       GetAppearanceDisplayName(entryApp), // 此处设置停靠
                                                                       GetAppearanceDisplayName(panelApp));// 容器
            base.AddCheckResult(result);
        }

        /// <summary>
        /// Creates one risk result per repeated group, naming the parent container, all its members
        /// and the shared dock label.
        /// </summary>
        void CreateCheckResultForRepeat(string formId, int dock, ControlAppearance container, List<ControlAppearance> apps)
        {
            BosCheckResult result = new BosCheckResult()
            {
                CheckObject = formId,
                CheckSubItemName = ResManager.LoadKDString("容器内，不允许同时存在多个充满（或相同停靠）的控件", "00215132030032470", SubSystemType.FORM)
            };
            result.CheckResultType = BosCheckInfo.BosCheckResultType.Risk;
            var sdockName = "";
            // Dock values 1 to 5 map to the labels top, bottom, left, right and fill; any other
            // value leaves the label empty in the message.
            switch (dock)
            {
                case 1:
                    sdockName = ResManager.LoadKDString("上", "002057030011290", SubSystemType.FORM);
                    break;
                case 2:
                    sdockName = ResManager.LoadKDString("下", "002057030011293", SubSystemType.FORM);
                    break;
                case 3:
                    sdockName = ResManager.LoadKDString("左", "002057030011284", SubSystemType.FORM);
                    break;
                case 4:
                    sdockName = ResManager.LoadKDString("右", "002057030011287", SubSystemType.FORM);
                    break;
                case 5:
                    sdockName = ResManager.LoadKDString("充满", "002057030009727", SubSystemType.FORM);
                    break;
            }
            var results = string.Format(ResManager.LoadKDString("父容器：[{0}] ，存在以下子控件[{1}]同时设置了[{2}停靠]，建议只保留一个[{2}停靠]。",
                                                                       "00215132030032473", SubSystemType.FORM),
                                                                       GetAppearanceDisplayName(container),
                                                                       string.Join(",", apps.Select(a => GetAppearanceDisplayName(a)).ToArray()),
                                                                       sdockName);
            result.CheckResult = results;
            base.AddCheckResult(result);
        }
    }
}
