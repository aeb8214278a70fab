// Stand-in for the platform's Kingdee.BOS.Msg.UnifiedProcessModel.InitFileTypeEnum: the field kinds of a unified process template.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Msg.UnifiedProcessModel
{
    public enum InitFileTypeEnum
    {
        normal = 0,
        money = 1,
        object_tip = 2
    }
}
