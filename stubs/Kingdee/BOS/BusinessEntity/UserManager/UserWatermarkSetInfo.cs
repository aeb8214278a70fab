// Stand-in for the platform's Kingdee.BOS.BusinessEntity.UserManager.UserWatermarkSetInfo: the watermark shown on users' screens.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.BusinessEntity.UserManager
{
    public class UserWatermarkSetInfo
    {
        public bool IsStart { get; set; }

        public int ShowType { get; set; }

        public double Opacity { get; set; }

        public string WatermarkText { get; set; }

        public string LicText { get; set; }
    }
}
