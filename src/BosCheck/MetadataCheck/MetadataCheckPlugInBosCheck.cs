/*
 * Runs the check plug-ins registered on each checked form, one form at a time. Each plug-in gets
 * this check's item and context and sees only the current form, and its results are merged into
 * this check. A plug-in failure is logged with the plug-in's type name and does not stop the other
 * plug-ins. A failure while creating plug-ins skips that form only.
 */
using Kingdee.BOS.Core.BosCheck;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Util;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.App.Core.BosCheck.MetadataCheck
{
    /// <summary>
    /// 元数据检测插件，用于执行元数据中注册的检测插件
    /// </summary>
    public class MetadataCheckPlugInBosCheck : AbstractMetadataBosCheck
    {
        public MetadataCheckPlugInBosCheck()
        {
            CheckItem = new BosCheckInfo()
            {
                Name = "元数据检测插件",
                Desc = "执行元数据注册的检测插件"
            };
        }

        public override void Check()
        {
            base.Check();
            foreach (var item in CheckedObjects)
            {
                if (IsCancellationRequested())
                    break;
                try
                {
                    var checkPlugIns = item.BusinessInfo.GetForm().CreateMetadataCheckPlugIns();
                    if (checkPlugIns.IsEmpty())
                        continue;
                    foreach (var plugin in checkPlugIns)
                    {
                        // Breaking here leaves only the inner loop, so the outer loop's own
                        // cancellation test then stops the remaining forms.
                        if (IsCancellationRequested())
                            break;
                        try
                        {
                            plugin.CheckItem = CheckItem;
                            plugin.SetContext(CheckContext);
                            // A one-element list limits the plug-in to the form being processed.
                            plugin.CheckedObjects = new List<FormMetadata>(new[] { item });
                            plugin.Check();
                            AddCheckResult(plugin.CheckResults);
                        }
                        catch (Exception e)
                        {
                            // The exception is serialized to JSON, so its message and stack trace
                            // go into the log text.
                            AddLog(string.Format("[{0}]业务插件检测异常:{1}", plugin.GetType().FullName, JsonConvert.SerializeObject(e)));
                        }
                    }
                }
                catch (Exception e)
                {
                    AddLog(e);
                }
            }
        }
    }
}
