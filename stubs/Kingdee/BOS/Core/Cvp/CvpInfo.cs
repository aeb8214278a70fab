// Stand-in for the platform's Kingdee.BOS.Core.Cvp.CvpInfo: a data protection provider (a row of T_BOS_CVPINFO) and its key settings.
using System;

namespace Kingdee.BOS.Core.Cvp
{
    [Serializable]
    public class CvpInfo
    {
        public string ID { get; set; }

        public string Name { get; set; }

        public string ClassName { get; set; }

        public int LocationType { get; set; }

        public string DataInfo { get; set; }

        public string RootInfo { get; set; }

        public string Files { get; set; }

        public bool IsEnableIV { get; set; }

        public int EnType { get; set; }

        public string CustomPara { get; set; }

        public bool IsDefault { get; set; }

        public bool IsSysPreSet { get; set; }

        public bool IsVisible { get; set; }
    }
}
