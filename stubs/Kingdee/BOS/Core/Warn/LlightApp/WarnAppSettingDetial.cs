// Stand-in for the platform's Kingdee.BOS.Core.Warn.LlightApp.WarnAppSettingDetial: the chart row (group, sum field, colour) of a light-app setting.
using System;

namespace Kingdee.BOS.Core.Warn.LlightApp
{
    public class WarnAppSettingDetial
    {
        public int DetialId { get; set; }

        public int LappsetId { get; set; }

        public string GroupField { get; set; }

        public string SumFiled { get; set; }

        public string Color { get; set; }

        public DateTime CreateTime { get; set; }
    }
}
