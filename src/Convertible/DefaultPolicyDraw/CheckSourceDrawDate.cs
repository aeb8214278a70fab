/*
 * Stops a draw conversion when the grouped source data holds more than one group, because those
 * source rows would produce more than one target bill. In that case it throws a validation
 * exception with a localized title and message. A single group or an empty sequence passes without
 * any effect.
 */
using Kingdee.BOS.Core.Metadata.ConvertElement;
using Kingdee.BOS.Core.Const;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn.Args;
using Kingdee.BOS.Core.Util;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Core.BusinessPolicyModel;
using Kingdee.BOS;
using Kingdee.BOS.Core;
using Kingdee.BOS.App.Core.Query;

namespace Kingdee.BOS.App.Core.Convertible.DefaultPolicyDraw
{
    /// <summary>
    /// 下推动作--校验是否可以多级下推（多个源单数据只能生成一个目标单）
    /// </summary>
    public sealed class CheckSourceDrawDate : ConvertLogicalUnit<DefaultConvertPolicyElement>
    {
        /// <summary>
        /// Count() enumerates this sequence, so it must be non-null when Do runs.
        /// </summary>
        [InputProperty]
        public IEnumerable<object> GroupingData { get; set; }

        public override void Do()
        {
            // 多个源单数据只能生成一个目标单
            if (GroupingData.Count() > 1)
            {
                string title = ResManager.LoadKDString("生成多张目标单据", "002002030001792", SubSystemType.PMAR);
                string messages = ResManager.LoadKDString("您选择的源单将会生成多张目标单据，请重新选择源单！", "002002030001795", SubSystemType.PMAR);
                // Throwing ends the step, so no target data is built for a selection that splits
                // into several bills.
                throw new KDExceptionValidate("convert", title, messages);
            }
        }

    }
}
