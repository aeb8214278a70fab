// Stand-in for the platform's Kingdee.BOS.Orm.Cvp.CvpConfig: the configuration a data protection provider is set up with.
namespace Kingdee.BOS.Orm.Cvp
{
    public class CvpConfig
    {
        public string DataInfo { get; set; }

        public string RootInfo { get; set; }

        public int EnType { get; set; }

        public bool IsEnableIV { get; set; }

        public string CustomPara { get; set; }

        public int LocationType { get; set; }

        public string Files { get; set; }
    }
}
