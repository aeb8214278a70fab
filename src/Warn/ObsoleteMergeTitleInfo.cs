/*
 * Marked obsolete, this is a plain data holder for a merged-message title: the title text plus a
 * list of group items and a list of sum items, exposed as public fields.
 */
#region Using Directive
using System;
using System.Collections.Generic;
using Kingdee.BOS.Log;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.ControlElement;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Orm.DataEntity;
#endregion

namespace Kingdee.BOS.App.Core.Warn
{
    /// <summary>
    /// 合并信息中标题的类型
    /// </summary>
    [Obsolete]
    public class ObsoleteMergeTitleInfo
    {
        public ObsoleteMergeTitleInfo()
        {
            // Both lists start empty rather than null, so callers can add items straight away.
            GroupItems = new List<string>();
            SumItems = new List<string>();
        }

        /// <summary>
        /// 合并信息中标题的内容
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// 分组的项目内容
        /// </summary>
        public List<string> GroupItems;

        /// <summary>
        /// 汇总的项目内容
        /// </summary>
        public List<string> SumItems;
    }
}
