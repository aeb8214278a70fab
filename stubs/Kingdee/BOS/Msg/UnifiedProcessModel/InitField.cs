// Stand-in for the platform's Kingdee.BOS.Msg.UnifiedProcessModel.InitField: a field of a unified process template.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Msg.UnifiedProcessModel
{
    public class InitField
    {
        public string Title { get; set; }

        public string Type { get; set; }
    }
}
