// Stand-in for the platform's Kingdee.BOS.Core.Cvp.CvpCreateSetting: data of the data protection (CVP) service.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Cvp
{
    [Serializable]
    public class CvpCreateSetting
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public int LocationType { get; set; }

        public bool EnableIV { get; set; }

        public bool IsDefault { get; set; }

        public bool IsSysPreSet { get; set; }

        public bool IsVisible { get; set; }

        public bool IsNewSetting { get; set; }

        public string Remark { get; set; }
    }
}
