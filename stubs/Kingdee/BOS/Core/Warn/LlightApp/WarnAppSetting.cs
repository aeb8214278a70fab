// Stand-in for the platform's Kingdee.BOS.Core.Warn.LlightApp.WarnAppSetting: the head row of a light-app setting.
using System;

namespace Kingdee.BOS.Core.Warn.LlightApp
{
    public class WarnAppSetting
    {
        public int Id { get; set; }

        public string WarnSolutionId { get; set; }

        public DateTime CreateTime { get; set; }

        public DateTime ModifyTime { get; set; }
    }
}
