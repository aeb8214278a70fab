/*
 * A metadata check that warns when field controls placed in the same container overlap in the
 * first layout of each checked form. Control appearances are grouped by Container, leaving out
 * head, sub-head, tab page and watermark appearances and controls of entry entities, and each pair
 * within a group is compared once. Only controls with Dock 0 or 5 are compared. A Dock 5 control
 * is treated as a 5000 by 5000 area that starts at left 0 below the total height of the top-docked
 * controls. All findings for a form are collected into one Warning result, and an exception is
 * logged before the check moves on to the next form.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using Kingdee.BOS.Core.BosCheck;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ControlElement;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;

namespace Kingdee.BOS.App.Core.BosCheck.MetadataCheck
{
    public class ControlPositionBosCheck : AbstractMetadataBosCheck
    {
        public ControlPositionBosCheck()
        {
            // The check metadata is set in the constructor.
            this.CheckItem = new BosCheckInfo
            {
                Name = "字段控件的位置重叠检测",
                Desc = "字段控件的位置重叠检查，防止同一个面板中字段控件覆盖看不见"
            };
        }


        public override void Check()
        {
            base.Check();

            foreach (var m in this.CheckedObjects)
            {
                // Cancellation is checked only between forms, never inside the pair comparisons.
                if (this.IsCancellationRequested())
                {
                    return;
                }

                try
                {
                    //得到表单实体的
                    string nid = m.BusinessInfo.GetForm().Id;

                    // Entry keys are matched case-insensitively, so controls of any entry entity
                    // are dropped from the groups.
                    var entryEntityKeys = m.BusinessInfo.Entrys.Where(a => a is EntryEntity).Select(a => a.Key).ToList(); //所有的实体列表

                    var badApps = new StringBuilder();//控件位置重叠

                    // Only LayoutInfos[0] is inspected. A form without layouts throws here, and
                    // the catch block logs the exception.
                    var groups = from a in m.LayoutInfos[0].Appearances.OfType<ControlAppearance>()
                                 where !(a is HeadEntityAppearance) && //除去单据头
                                 !(a is SubHeadEntityAppearance) && //除去子表头
                                 !(a is TabPageAppearance) &&
                                 !(a is WaterMarkAppearance) &&
                                 !entryEntityKeys.Contains(a.EntityKey, StringComparer.OrdinalIgnoreCase) //除去分录的所有分录控件，依赖分录控件的字段会取自个性化模型某分录字段的集合
                                 group a by a.Container; //根据容器进行分组

                    foreach (var g in groups)
                    {
                        var apps = g.ToList(); //转换成列表
                        // Using j > i compares each pair once, so a group of 4 controls needs 6
                        // comparisons.
                        for (int i = 0; i < apps.Count; i++)
                        {
                            var appI = apps[i];

                            // The casts truncate, so a left of 10.7 becomes 10.
                            int left = (int)appI.Left; //左边隔
                            int top = (int)appI.Top; //顶边隔
                            int width = (int)appI.Width; //宽度
                            int height = (int)appI.Height; //高度

                            for (int j = i + 1; j < apps.Count; j++)
                            {
                                var appJ = apps[j];
                                int left2 = (int)appJ.Left; //左边隔
                                int top2 = (int)appJ.Top; //顶边隔
                                int width2 = (int)appJ.Width; //宽度
                                int height2 = (int)appJ.Height; //高度

                                //仅仅判断是普通平铺的控件，不需要判断停靠的如放在最下面的备注等的停靠性控件
                                if ((appI.Dock == 0 || appI.Dock == 5) && (appJ.Dock == 0 || appJ.Dock == 5))
                                {
                                    if (appI.Dock == 5)
                                    {
                                        left = 0; //左边隔
                                        // The fill area starts below the top-docked controls of
                                        // the same group; for example, top-docked heights of 30
                                        // and 40 place it at top 70.
                                        top = GetDockTopHeight(apps);//减去顶部停靠高度
                                        width = 5000; //宽度
                                        height = 5000; //高度
                                    }
                                    if (appJ.Dock == 5)
                                    {
                                        left2 = 0; //左边隔
                                        top2 = GetDockTopHeight(apps);//减去顶部停靠高度
                                        width2 = 5000; //宽度
                                        height2 = 5000; //高度
                                    }

                                    //比较是否相交
                                    if (IsIntersectsWith(left, top, width, height, left2, top2, width2, height2))
                                    {
                                        // Two ordinary controls are reported as overlapping. When
                                        // one is a fill control, the message says it may be
                                        // covered, and displayType 2 makes Dock 0 read as not set.
                                        if (appI.Dock != 5 && appJ.Dock != 5)
                                        {
                                            badApps.AppendLine(string.Format(ResManager.LoadKDString("[{0}、{1}]  存在位置重叠", "00215132030036982"), appI.Caption + appI.Key + GetDockDesc(appI.Dock), appJ.Caption + appJ.Key + GetDockDesc(appJ.Dock)));
                                        }
                                        else
                                        {
                                            badApps.AppendLine(string.Format(ResManager.LoadKDString("[{0}、{1}]  可能存在控件被覆盖遮挡", "00215132030037161"), appI.Caption + appI.Key + GetDockDesc(appI.Dock, 2), appJ.Caption + appJ.Key + GetDockDesc(appJ.Dock, 2)));
                                        }

                                    }
                                }
                            }
                        }
                    }

                    // One result per form collects every overlapping pair as a separate line.
                    if (badApps.Length > 0)
                    {
                        var err = new BosCheckResult
                        {
                            CheckObject = nid,
                            CheckSubItemName = ResManager.LoadKDString("字段控件的位置重叠检测", "00215132030036981"),
                            CheckResultType = BosCheckInfo.BosCheckResultType.Warning,
                            CheckResult = string.Format(ResManager.LoadKDString("以下控件存在位置重叠，可能会导致控件覆盖遮挡的问题：\r\n{0}", "00215132030036980"), badApps),
                        };
                        this.AddCheckResult(err);
                    }

                }
                catch (Exception e)
                {
                    this.AddLog(e);
                }
            }



        }

        private int GetDockTopHeight(List<ControlAppearance> apps)
        {
            // The sum is 0 when no control in the group has Dock 1.
            int topHeight = apps.Where(a => a.Dock == 1).Sum(a => (int)a.Height); //所有顶部停靠的总高度
            return topHeight;
        }


        /// <summary>
        /// With displayType 1, Dock 0 gives an empty suffix. Any other value gets the dock prefix
        /// plus a direction label, and a value outside 1 to 5 gets the prefix alone.
        /// </summary>
        private string GetDockDesc(int dock, int displayType = 1)
        {
            if (dock == 0)
            {
                if (displayType == 1)
                {
                    return ""; //普通方式，不需要做提示
                }
                else
                {
                    return ResManager.LoadKDString("未设置停靠方式", "00215132030037160");
                }
            }
            string desc = ResManager.LoadKDString("停靠方式:", "00215132030036984");
            switch (dock)
            {
                case 1:
                    desc += ResManager.LoadKDString("上", "002057030011290");
                    break;
                case 2:
                    desc += ResManager.LoadKDString("下", "002057030011293");
                    break;
                case 3:
                    desc += ResManager.LoadKDString("左", "002057030011284");
                    break;
                case 4:
                    desc += ResManager.LoadKDString("右", "002057030011287");
                    break;
                case 5:
                    desc += ResManager.LoadKDString("充满", "002057030009727");
                    break;
            }
            return desc;
        }


        /// <summary>
        /// 判断两个矩阵是否相交
        /// </summary>
        /// <returns></returns>
        private bool IsIntersectsWith(int l1, int t1, int w1, int h1, int l2, int t2, int w2, int h2)
        {
            var rect1 = new Rectangle(location: new Point(l1, t1), size: new Size(w1, h1)); //控件1
            var rect2 = new Rectangle(location: new Point(l2, t2), size: new Size(w2, h2)); //控件2

            // Rectangle.Intersect returns Rectangle.Empty when there is no overlap. Controls that
            // only touch, such as left 0 width 100 beside left 100, give a zero-width rectangle
            // that is not Empty but is rejected by the next check.
            var rectIntersect = Rectangle.Intersect(rect1, rect2);
            if (rectIntersect == Rectangle.Empty)
            {
                return false; //没有交叉
            }

            // Overlaps 3 pixels or less in either direction are ignored; for example, a 2 by 50
            // overlap passes, while a 4 by 4 overlap is reported.
            if (rectIntersect.Height <= 3 || rectIntersect.Width <= 3)
            {
                return false; //交叉重叠的区域小于3个像素，默认算作没有相交
            }

            return true;
        }

    }
}
